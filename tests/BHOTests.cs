using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Xunit;

namespace Sideload
{
	public class BHOTests
	{
		// {0} to {2} mark where a button belongs.
		const string Page = "<a href=\"http://e.example/a.mp3\">a</a>{0}<a class=\"x slignore\" href=\"http://e.example/c.mp3\">c</a><a class=\"x\" href=\"https://e.example/b.ogg\">b</a>{1}"
			+ "<a href=\"javascript:play('https://e.example/d.m4a')\">d</a>{2}<a href=\"http://e.example/e.html\">e</a><a href=\"ftp://e.example/f.mp3\">f</a>";
		static readonly string Plain = string.Format(Page, "", "", "");

		static Browser Hooked()
		{
			Browser browser = new Browser();
			new BHO().SetSite(browser);
			return browser;
		}

		static string Load(Browser browser, string url)
		{
			browser.Navigate(url, Plain);
			return ((HTMLDocument)browser.Document).Html;
		}

		[Fact]
		public void RegisterLeavesOneKeyAndUnregisterRemovesIt()
		{
			BHO.RegisterBHO(typeof(BHO));
			BHO.RegisterBHO(typeof(BHO));
			Assert.Equal(new[] { "{b4ceb816-a720-423a-82f2-63553142634d}" }, Registry.LocalMachine.OpenSubKey(BHO.BHOKEYNAME).GetSubKeyNames());
			BHO.UnregisterBHO(typeof(BHO));
			BHO.UnregisterBHO(typeof(BHO));
			Assert.Empty(Registry.LocalMachine.OpenSubKey(BHO.BHOKEYNAME).GetSubKeyNames());
		}

		[Fact]
		public void SetSiteKeepsTheBrowserUntilNull()
		{
			BHO bho = new BHO();
			Browser browser = new Browser();
			Assert.Equal(0, bho.SetSite(browser));
			Guid unknown = new Guid("00000000-0000-0000-C000-000000000046");
			IntPtr site;
			Assert.Equal(0, bho.GetSite(ref unknown, out site));
			Assert.NotEqual(IntPtr.Zero, site);
			Assert.Equal(0, bho.SetSite(null));
			Assert.Equal(Plain, Load(browser, "http://e.example/"));
		}

		[Fact]
		public void ButtonFollowsEachHttpMediaLinkNotIgnored()
		{
			string icon = Path.Combine(Path.GetDirectoryName(typeof(BHO).Assembly.Location), "btn_sideload.gif");
			Assert.True(File.Exists(icon));
			string html = Regex.Replace(Load(Hooked(), "http://e.example/"), "<a class=\"slignore\" href=\"http://www\\.music-locker\\.example/locker/cb/sideload/\\?partner=YOUR_PARTNER_ID&url=([^\"]*)\"[^>]*><img src=\""
				+ Regex.Escape(new Uri(icon).AbsoluteUri) + "\"[^>]*></a>", "[$1]");
			Assert.Equal(string.Format(Page, "[http%3a%2f%2fe.example%2fa.mp3]", "[https%3a%2f%2fe.example%2fb.ogg]", "[https%3a%2f%2fe.example%2fd.m4a]"), html);
		}

		[Fact]
		public void MediaHostPagesGetNoButton()
		{
			Assert.Equal(Plain, Load(Hooked(), "http://www.media-host.example/list"));
		}
	}
}
