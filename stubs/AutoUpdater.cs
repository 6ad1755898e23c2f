// Stand-in for AutoUpdater.NET, which is not served on NuGet: it downloads the update XML in the
// background and tells on the console when it offers a newer version than this program's.
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    static class AutoUpdater
    {
        public static void Start(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient();
                    var item = XDocument.Parse(await client.GetStringAsync(url)).Root;
                    var version = new Version((string)item.Element("version"));
                    if (version > Assembly.GetEntryAssembly().GetName().Version)
                    {
                        Console.WriteLine("Update " + version + " is available at " + (string)item.Element("url"));
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
