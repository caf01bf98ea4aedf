/*
 * Marks a cross-selling entry as an Artikel subtype without any added members.
 */
using System;

using Draderel.Common;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class CrossSelling : Artikel
	{
	}
}
