// Stand-in for TidyManaged (HTML Tidy wrapper, not served by any registry): only the members Draderel.Utils.HtmlUtils calls,
// the cleaning handed on to HtmlAgilityPack.
using System;
using System.Linq;
using HtmlAgilityPack;

namespace TidyManaged
{
	public enum AutoBool
	{
		No,
		Yes,
		Auto
	}

	public class Document : IDisposable
	{
		private readonly HtmlDocument html = new HtmlDocument();

		private Document(string text)
		{
			html.OptionFixNestedTags = true;
			html.OptionAutoCloseOnEnd = true;
			html.LoadHtml(text);
		}

		public static Document FromString(string text) => new Document(text);

		/// <summary>Removes Word's markup: o:p tags, Mso classes and mso- styles.</summary>
		public bool CleanWord2000 { get; set; }

		public bool LineBreakBeforeBR { get; set; }

		public AutoBool OutputBodyOnly { get; set; } = AutoBool.Auto;

		public bool Quiet { get; set; }

		public int WrapAt { get; set; }

		public void CleanAndRepair()
		{
			if (!CleanWord2000) return;
			foreach (var node in html.DocumentNode.Descendants().ToList())
			{
				if (node.Name.StartsWith("o:"))
				{
					node.ParentNode.RemoveChild(node, true);
					continue;
				}
				var cssClass = node.GetAttributeValue("class", null);
				if (cssClass != null && cssClass.StartsWith("Mso")) node.Attributes.Remove("class");
				var style = node.GetAttributeValue("style", null);
				if (style != null)
				{
					var kept = string.Join(";", style.Split(';').Where(s => s.Trim().Length > 0 && !s.Trim().StartsWith("mso-")));
					if (kept.Length == 0) node.Attributes.Remove("style");
					else node.SetAttributeValue("style", kept);
				}
			}
		}

		public string Save()
		{
			var body = html.DocumentNode.SelectSingleNode("//body");
			var text = OutputBodyOnly != AutoBool.No && body != null ? body.InnerHtml : html.DocumentNode.OuterHtml;
			return LineBreakBeforeBR ? text.Replace("<br", "\n<br") : text;
		}

		public void Dispose()
		{
		}
	}
}
