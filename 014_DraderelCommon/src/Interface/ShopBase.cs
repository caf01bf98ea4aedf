/*
 * Identifies a shop by id, marketplace and name; ToString renders "Name (Id,Marketplace)".
 */
using System;
using System.Xml.Serialization;

namespace Draderel.Common.Interface {
	[Serializable]
	public class ShopBase {

		public long Id { get; set; }
		public Marketplaces Marketplace { get; set; }
		public string Name { get; set; }

		public override string ToString() {
			return string.Format("{0} ({1},{2})", Name, Id, Marketplace);
		}
	}
}
