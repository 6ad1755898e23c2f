/*
 * Connects to the device first when the saved autoconnect setting is on, then serves the
 * AppController and CloverController web APIs on localhost port 9090 until the process ends.
 */
using System.Threading.Tasks;
using EmbedIO;
using SoldaNex.app.controllers;
using SoldaNex.Properties;

namespace SoldaNex
{
    class Program
    {
        public static async Task Main()
        {
            if (Settings.Default.autoconnect)
            {
                new AppController().CloverConnect();
            }

            await CreateWebServer("http://localhost:9090/").RunAsync();
        }

        public static WebServer CreateWebServer(string url)
        {
            return new WebServer(url)
                .WithWebApi("/", m => m.WithController<AppController>().WithController<CloverController>());
        }
    }
}
