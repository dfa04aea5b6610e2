// Does the host's part and no more: regasm's, and Internet Explorer's for one page (PAGE URL).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using SHDocVw;

namespace Sideload
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args[0] == "register")
				BHO.RegisterBHO(typeof(BHO));
			else if (args[0] == "unregister")
				BHO.UnregisterBHO(typeof(BHO));
			else
			{
				Browser browser = new Browser();
				List<BHO> bhos = new List<BHO>();
				RegistryKey key = Registry.LocalMachine.OpenSubKey(BHO.BHOKEYNAME);
				if (key != null)
				{
					foreach (string guid in key.GetSubKeyNames())
					{
						if (new Guid(guid) == typeof(BHO).GUID)
						{
							BHO bho = new BHO();
							bho.SetSite(browser);
							bhos.Add(bho);
						}
					}
					key.Close();
				}
				browser.Navigate(args[1], File.ReadAllText(args[0]));
				Console.Write(((mshtml.HTMLDocument)browser.Document).Html);
				foreach (BHO bho in bhos)
					bho.SetSite(null);
			}
		}
	}
}
