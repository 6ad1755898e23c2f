/*
 * Tests the web routes end to end. A static constructor starts a second server on port 9091, and
 * each test sends real HTTP requests and checks the JSON answers, saved settings and database
 * rows. All tests share the process-wide settings and the single CloverConnectorClient, so most
 * tests first connect over USB through the app route instead of relying on state left by another
 * test. After each payment request, the result is read back through clover/get-response by
 * response type.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SoldaNex;
using SoldaNex.app.Data;
using SoldaNex.Clover;
using SoldaNex.Properties;
using Xunit;

namespace Tests
{
    public class RouteTests
    {
        private static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://localhost:9091/") };

        /// <summary>
        /// The server is started once when the class is first used and is never awaited, so it
        /// keeps listening for the whole run. Port 9091 keeps it apart from the 9090 server that
        /// Program.Main starts in AutoConnectsAtStart.
        /// </summary>
        static RouteTests()
        {
            _ = Program.CreateWebServer("http://localhost:9091/").RunAsync();
        }

        private static async Task<JToken> Get(string path) => JToken.Parse(await http.GetStringAsync(path));

        private static async Task<JToken> Post(string path, string body) =>
            JToken.Parse(await (await http.PostAsync(path, new StringContent(body))).Content.ReadAsStringAsync());

        /// <summary>
        /// Returns only the data member; for example, type SalesResponse yields the last sale
        /// response with its Payment.
        /// </summary>
        private static async Task<JToken> Response(string type) => (await Get("clover/get-response?ResponseType=" + type))["data"];

        /// <summary>
        /// Settings.Default is shared in the process, so these values are what the connect route
        /// sees, and the route must answer true.
        /// </summary>
        private static async Task Connect(string type, string endpoint = "")
        {
            Settings.Default.connectionType = type;
            Settings.Default.lastWSEndpoint = endpoint;
            Assert.True((bool)await Get("app/clover-connect"));
        }

        [Fact]
        public async Task AppRoutesAnswer()
        {
            Assert.Equal("1.0.0.0", (string)(await Get("version"))["data"]);
            Assert.True((bool)await Get("app/status"));
            Assert.True((bool)await Get("app/check-update"));
        }

        [Fact]
        public async Task CloverConfigIsSavedAndReadBack()
        {
            await Post("app/set-clover-config", "{'ConnectionType':'WIFI','CloverIP':'localhost','CloverPort':4000,'AutoConnect':true}");
            Settings.Default.Reload();
            Assert.Equal("wss://localhost:4000/remote_pay", Settings.Default.lastWSEndpoint);
            Assert.Equal("WIFI:localhost:4000:True", string.Join(":", (await Get("app/get-clover-config")).Values()));
        }

        [Fact]
        public async Task ConnectsOverUsbAndPairsOverNetwork()
        {
            await Connect("USB");
            // A USB connect needs no pairing, so both status flags come back true.
            Assert.Equal("True:True", string.Join(":", (await Get("clover/status"))["data"].Values()));

            // A wss endpoint with a host goes through pairing, which yields a six-digit code and
            // the PAIRED state right after connecting.
            await Connect("WIFI", "wss://localhost:12345/remote_pay");
            Assert.Matches("^[0-9]{6}$", (string)(await Get("clover/get-pairing-code"))["data"]);
            Assert.Equal("PAIRED", (string)(await Get("clover/get-pairing-state"))["data"]["State"]);
        }

        [Fact]
        public void AutoConnectsAtStart()
        {
            // Disconnecting first means a connection left by another test cannot already count as
            // ready.
            CloverConnectorClient.GetInstance().Disconnect();
            Settings.Default.connectionType = "USB";
            Settings.Default.autoconnect = true;
            // Main is not awaited because its server runs forever; the connect step runs before
            // its first await, so DeviceReady is already set when Main hands back its task.
            _ = Program.Main();
            Assert.True(CloverConnectorClient.GetInstance().DeviceReady);
        }

        [Fact]
        public async Task PaymentRequestsAnswerAndAreRecorded()
        {
            await Connect("USB");
            // Form bodies are URL-encoded pairs; the sale's amount and order_id come back as the
            // payment's amount and externalPaymentId.
            await Post("clover/sales-request", "amount=1250&order_id=ORD-1");
            var sale = (await Response("SalesResponse"))["Payment"];
            Assert.Equal("1250:ORD-1", sale["amount"] + ":" + sale["externalPaymentId"]);
            await Post("clover/auth-request", "amount=2000&order_id=ORD-2");
            var id = (string)(await Response("AuthResponse"))["Payment"]["id"];
            using (var db = new MyDatabaseContext())
            {
                // Both rows are found by the payment ids the device returned and are ordered by
                // amount, so the 1250 sale comes before the 2000 auth.
                var rows = db.Payments.Where(p => p.PaymentId == id || p.PaymentId == (string)sale["id"]).OrderBy(p => p.Amount);
                Assert.Equal(new[] { "sale:1250:ORD-1", "auth:2000:ORD-2" }, rows.Select(p => p.PaymentType + ":" + p.Amount + ":" + p.ExternalPaymentId));
            }

            // The adjust, refund, retrieve and void requests all target the auth payment;
            // retrieving by ext=ORD-2 shows the tip of 300 that the adjust set.
            await Post("clover/adjust-request", "amount=300&order_id=ORD-2&payment_id=" + id);
            Assert.Equal(300, (long)(await Response("TipAdjustAuthResponse"))["TipAmount"]);
            await Post("clover/refund-request", "amount=500&order_id=ORD-2&payment_id=" + id);
            Assert.Equal(500, (long)(await Response("RefundPaymentResponse"))["Amount"]);
            await Post("clover/retrieve-payment-request", "ext=ORD-2");
            Assert.Equal(300, (long)(await Response("RetrievePaymentResponse"))["Payment"]["tipAmount"]);
            await Post("clover/void-request", "order_id=ORD-2&payment_id=" + id);
            Assert.Equal("VOIDED", (string)(await Response("VoidPaymentResponse"))["Payment"]["result"]);
            await Post("clover/closeout-request", "");
            Assert.True((bool)(await Response("CloseoutResponse"))["Success"]);

            // An unknown payment id gives a stored response with Success false rather than an HTTP
            // error.
            await Post("clover/void-request", "order_id=ORD-2&payment_id=UNKNOWN");
            Assert.False((bool)(await Response("VoidPaymentResponse"))["Success"]);
        }

        [Fact]
        public async Task PrintResetAndDisconnect()
        {
            await Connect("USB");
            // Console output is captured so the printer lines, the drawer and the reset can be
            // checked in order. The original writer is restored before the asserts, so a failing
            // assert does not leave the console redirected.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            // Lines come in Datas as JSON, and IsOpenCashDrawer true makes the drawer line follow
            // both printed lines.
            await Post("clover/print-request", "{'Datas': ['Total 12.50', 'Thank you'], 'IsOpenCashDrawer': true}");
            await Get("clover/reset-request");
            Console.SetOut(console);
            Assert.Equal("Printer: Total 12.50\nPrinter: Thank you\nCash drawer opened\nDevice reset\n", printed.ToString());
            // An empty body is rejected with a message instead of printing.
            Assert.Equal("Invalid data input", (string)(await Post("clover/print-request", ""))["message"]);

            // After disconnecting, status reports not connected, and a sale request leaves the
            // stored SalesResponse empty.
            await Get("clover/disconnect-request");
            Assert.Equal("Clover is not connected", (string)(await Get("clover/status"))["message"]);
            await Post("clover/sales-request", "amount=100&order_id=ORD-3");
            Assert.Equal("SalesResponse is empty", (string)(await Get("clover/get-response?ResponseType=SalesResponse"))["message"]);
        }
    }
}
