/*
 * Serves app-level HTTP routes: an update check, a liveness probe, reading and saving the terminal
 * connection settings, and starting a connection. The settings live in Settings.Default.
 * SetCloverConfig builds a wss endpoint from IP and port and stores it as lastWSEndpoint, and
 * CloverConnect reads that value later. So a network connection uses whatever was last saved
 * through set-clover-config.
 */
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Serilog;
using System.Threading.Tasks;
using SoldaNex.app.models;
using SoldaNex.Clover;
using SoldaNex.Properties;
using EmbedIO;

namespace SoldaNex.app.controllers
{
    class AppController : WebApiController
    {
        private readonly CloverConnectorClient cloverClient = CloverConnectorClient.GetInstance();

        [Route(HttpVerbs.Get, "/app/check-update")]
        public object CheckUpdate()
        {
            // Start is handed the update feed and the route returns true straight away, whether or
            // not an update exists.
            AutoUpdaterDotNET.AutoUpdater.Start("https://updates.example/update.xml");

            return true;
        }

        [Route(HttpVerbs.Get, "/app/status")]
        public object GetAppStatus()
        {

            return true;
        }


        [Route(HttpVerbs.Get, "/app/get-clover-config")]
        public Task<AppSettingModel> GetCloverConfig()
        {

            return Task.FromResult(new AppSettingModel
            {
                ConnectionType = Settings.Default.connectionType,
                CloverIP = Settings.Default.CloverIP,
                CloverPort = Settings.Default.CloverPort,
                AutoConnect = Settings.Default.autoconnect
            });
        }

        [Route(HttpVerbs.Post, "/app/set-clover-config")]
        public async Task<bool> SetCloverConfig()
        {
            var m = await HttpContext.GetRequestDataAsync<AppSettingModel>();

            var endpoint = "wss://" + m.CloverIP + ":" + m.CloverPort + "/remote_pay";

            Settings.Default.connectionType = m.ConnectionType;
            Settings.Default.lastWSEndpoint = endpoint;
            Settings.Default.CloverIP = m.CloverIP;
            Settings.Default.CloverPort = m.CloverPort;
            Settings.Default.autoconnect = m.AutoConnect;
            // Save persists the values so they survive a restart; without it the changes last only
            // for this process.
            Settings.Default.Save();

            return true;
        }

        [Route(HttpVerbs.Get, "/app/clover-connect")]
        public object CloverConnect()
        {
            // The comparison is case-sensitive, so any value other than exactly "USB", including
            // null, takes the WebSocket path with the saved lastWSEndpoint.
            if(Settings.Default.connectionType == "USB")
            {
             cloverClient.Connect("USB");

            } else
            {
                cloverClient.Connect(Settings.Default.lastWSEndpoint);
            }

            return true;
        }


    }
}
