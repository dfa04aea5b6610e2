using System;
using System.Text.RegularExpressions;


using System.IO;
using System.Web;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using mshtml;
using SHDocVw;

namespace Sideload
{
	[ComVisible(true),Guid("B4CEB816-A720-423a-82F2-63553142634D"), ClassInterface(ClassInterfaceType.None)]
	public partial class BHO: IObjectWithSite
	{
        public static string BHOKEYNAME = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";

        private WebBrowser webBrowser;
        private string iconUri;

        public BHO()
        {
            iconUri = this.GetType().Assembly.Location;
            iconUri = Path.Combine(Path.GetDirectoryName(iconUri), "btn_sideload.gif");
            iconUri = new Uri(iconUri).AbsoluteUri;
        }

        private void OnDocumentComplete(object frame, ref object urlObj)
        {
            if (webBrowser != frame)
                return;

            IHTMLDocument2 doc = webBrowser.Document as IHTMLDocument2;

            if (doc == null || doc.location.hostname.IndexOf("media-host.example") != -1)
                return;

            Match match, match1;
        	string className, href, urlEncoded, iconHTML;
        	
            foreach (IHTMLElement element in doc.links)
        	{
                className = (string)element.getAttribute("className", 0);
                
                if( className != null ) {
                    // find slignore class, ignore this element if found.
                    foreach (string name in className.Split(' '))
                    {
                        if (name.Equals("slignore"))
                        {
                            className = null;
                            break;
                        }
                    }
                    
                    if( className == null ) continue;
                }
                
        		href = (string)element.getAttribute("href", 0);
                if (href.StartsWith("javascript:"))
                {
                    match = Regex.Match(href, @"javascript:.*(?:(?:""(?<url>[^""]*)"")|('(?<url>[^']*)'))");
                    if (match.Success && match.Groups.Count == 3)
                    {
                        href = match.Groups["url"].Value;
                    }
                }
                match1 = Regex.Match(href, @"^(http|https):/");
                match = Regex.Match(href, @".mp3$|.mp4$|.m4a$|.aac$|.wma$|.ogg$|.midi$");
        		if (match1.Success && match.Success )
        		{
                    urlEncoded = HttpUtility.UrlEncode(href);
                    iconHTML = string.Format("<a class=\"slignore\" href=\"http://www.music-locker.example/locker/cb/sideload/?partner=YOUR_PARTNER_ID&url={0}\" onClick=\"window.open('http://www.music-locker.example/locker/cb/sideload/?partner=YOUR_PARTNER_ID&url={1}','sideload','width=300,height=300,status=0,toolbar=0,location=0,menubar=0,directories=0,resizable=0,scrollbars=0'); return false;\"><img src=\"{2}\" title=\"Click to sideload file into your ValroVia locker.\" style=\"border:0px solid;font:8pt sans-serif;overflow:hidden;width:12px;height:12px;padding:0px;margin-left:4px;margin-right:4px;\"></a>", urlEncoded, urlEncoded, iconUri);
					element.insertAdjacentHTML("afterEnd", iconHTML);
				}
        	}			
        }

        #region Register/Unregister Functions

        //OnRegister method to create the registry keys
        [ComRegisterFunction]
        public static void RegisterBHO(Type t)
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);

            if (registryKey == null)
                registryKey = Registry.LocalMachine.CreateSubKey(BHOKEYNAME);

            string guid = t.GUID.ToString("B");
            RegistryKey ourKey = registryKey.OpenSubKey(guid);

            if (ourKey == null)
                ourKey = registryKey.CreateSubKey(guid);

            registryKey.Close();
            ourKey.Close();
        }

        //OnUnregister method to remove the registry keys
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type t)
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);
            string guid = t.GUID.ToString("B");

            if (registryKey != null)
            {
                registryKey.DeleteSubKey(guid, false);
                registryKey.Close();
            }
        }
        #endregion

        public int SetSite(object site)
        {
            if (site != null)
            {
                webBrowser = (WebBrowser)site;
                webBrowser.DocumentComplete += OnDocumentComplete;
            }
            else
            {
                webBrowser.DocumentComplete -= OnDocumentComplete;
                webBrowser = null;
            }
            return 0;
        }

        public int GetSite(ref Guid guid, out IntPtr ppvSite)
		{
            IntPtr punk = Marshal.GetIUnknownForObject(webBrowser);
            int hr = Marshal.QueryInterface(punk, ref guid, out ppvSite);
            Marshal.Release(punk);
            return hr;
		}
	}

    #region IObjectWithSite Interface

    [ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IObjectWithSite
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSite([MarshalAs(UnmanagedType.IUnknown)] object site);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSite(ref Guid guid, out IntPtr ppvSite);
    }
    #endregion
}
