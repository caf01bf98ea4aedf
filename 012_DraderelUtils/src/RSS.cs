/*
 * Holds the fields of one feed item, filled in by RssUtils.ParseRssItems.
 */
using System;
using Draderel.Utils;

namespace Draderel.Utils
{
	public class Rss
	{
		public Rss()
		{ }

		public struct Items
		{
			public string Title;
			public DateTime Date;
			public string Description;
			public string Link;
		}

	}
}
