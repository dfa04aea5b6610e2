// Stand-in for Internet Explorer's interop types (mshtml, SHDocVw): only what Sideload calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace mshtml
{
	public interface IHTMLLocation
	{
		string hostname { get; }
	}

	public interface IHTMLElement
	{
		object getAttribute(string strAttributeName, int lFlags);
		void insertAdjacentHTML(string where, string html);
	}

	public interface IHTMLElementCollection : IEnumerable { }

	public interface IHTMLDocument2
	{
		IHTMLLocation location { get; }
		IHTMLElementCollection links { get; }
	}

	// One page; its links are the <a> elements that have an href.
	public class HTMLDocument : IHTMLDocument2, IHTMLLocation
	{
		public string Html;
		private Links anchors = new Links();

		public HTMLDocument(string url, string html)
		{
			hostname = new Uri(url).Host;
			Html = html;
			foreach (Match m in Regex.Matches(html, @"(<a\s[^>]*>).*?</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				Anchor anchor = new Anchor { doc = this, startTag = m.Groups[1].Value, end = m.Index + m.Length };
				if (anchor.getAttribute("href", 0) != null)
					anchors.Add(anchor);
			}
		}

		public IHTMLLocation location => this;
		public IHTMLElementCollection links => anchors;
		public string hostname { get; private set; }

		private class Links : List<Anchor>, IHTMLElementCollection { }

		private class Anchor : IHTMLElement
		{
			public HTMLDocument doc;
			public string startTag;
			public int end;

			// As written, or null; className is the class attribute.
			public object getAttribute(string strAttributeName, int lFlags)
			{
				string name = strAttributeName == "className" ? "class" : strAttributeName;
				Match m = Regex.Match(startTag, @"\s" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
				return m.Success ? m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value : null;
			}

			public void insertAdjacentHTML(string where, string html)
			{
				doc.Html = doc.Html.Insert(end, html);
				foreach (Anchor anchor in doc.anchors)
					if (anchor.end > end)
						anchor.end += html.Length;
			}
		}
	}
}

namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

	public interface WebBrowser
	{
		object Document { get; }
		event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
	}

	// Loads a page into a new document, then raises DocumentComplete as the browser does.
	public class Browser : WebBrowser
	{
		public object Document { get; private set; }
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public void Navigate(string url, string html)
		{
			Document = new mshtml.HTMLDocument(url, html);
			object urlObj = url;
			DocumentComplete?.Invoke(this, ref urlObj);
		}
	}
}
