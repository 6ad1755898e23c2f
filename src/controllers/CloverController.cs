/*
 * Serves the HTTP routes that drive the payment terminal through the CloverConnectorClient from
 * GetInstance, plus a version query. Transaction routes first read form fields and set the
 * matching current*Response field on the client to null. They then start the operation and answer
 * OK at once, without waiting for its outcome. Callers poll /clover/get-response with a
 * ResponseType name, which reads that same field and reports Fail while it is still null. Each
 * request clears only its own field, so a poll for that kind shows empty rather than an earlier
 * result after a new request starts.
 */
using EmbedIO.Routing;
using EmbedIO.WebApi;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using EmbedIO;
using SoldaNex.app.models;
using SoldaNex.app.services;
using SoldaNex.Clover;
using com.clover.remotepay.sdk;

namespace SoldaNex.app.controllers
{
    class CloverController : WebApiController
    {
        private readonly CloverConnectorClient cloverClient = CloverConnectorClient.GetInstance();

        [Route(HttpVerbs.Get, "/version")]
        public object GetVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return new
            {
                data = versionInfo.FileVersion
            };
        }

        [Route(HttpVerbs.Get, "/clover/status")]
        public object GetCloverStatus()
        {
            // Only a null connector counts as not connected; otherwise both flags are read
            // straight from the client, so Success can carry cloverConnected false.
            if (cloverClient.cloverConnector != null)
            {
                var data = new
                {
                    cloverConnected = cloverClient.DeviceConnected,
                    cloverIsReady = cloverClient.DeviceReady
                };
                return ResponseModel.Success(data);
            }

            return ResponseModel.Fail("Clover is not connected");
        }

        [Route(HttpVerbs.Get, "/clover/get-pairing-state")]
        public object GetCloverPairingState()
        {
            if (cloverClient.cloverConnector != null)
            {
                // The state and the code are returned as the client currently holds them, and the
                // connector check is the only guard.
                return ResponseModel.Success(cloverClient.DevicePairingState);
            }

            return ResponseModel.Fail("Clover is not connected");
        }

        [Route(HttpVerbs.Get, "/clover/get-pairing-code")]
        public object GetCloverPairingCode()
        {
            if (cloverClient.cloverConnector != null)
            {
                return ResponseModel.Success(cloverClient.DevicePairingCode);
            }

            return ResponseModel.Fail("Clover is not connected");
        }




        [Route(HttpVerbs.Post, "/clover/sales-request")]
        public Task<ResponseModel> SalesRequest([FormData] NameValueCollection data)
        {
            // long.Parse throws on an absent or non-numeric amount, so a bad request fails before
            // the stored sale result is cleared or the sale starts. The amount is passed on
            // unchanged, with no unit conversion here.
            var amount = long.Parse(data["amount"]);
            var order_id = data["order_id"];
            // Clearing first makes a SalesResponse poll report empty until this sale's result is
            // set, instead of returning the previous sale's.
            cloverClient.currentSaleResponse = null;
            cloverClient.DoSale(amount, order_id);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/auth-request")]
        public Task<ResponseModel> AuthRequest([FormData] NameValueCollection data)
        {
            var amount = long.Parse(data["amount"]);
            var order_id = data["order_id"];
            // Follows the same clear-then-start order as the sale and feeds the AuthResponse poll.
            cloverClient.currentAuthResponse = null;
            cloverClient.DoAuth(amount, order_id);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/void-request")]
        public Task<ResponseModel> VoidRequest([FormData] NameValueCollection data)
        {
            var paymentId = data["payment_id"];
            var order_id = data["order_id"];

            cloverClient.currentVoidPaymentResponse = null;

            // DoVoid takes the order id before the payment id, the reverse of the order the fields
            // are read above, and needs no amount.
            cloverClient.DoVoid(order_id, paymentId);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/refund-request")]
        public Task<ResponseModel> ReturnRequest([FormData] NameValueCollection data)
        {
            var paymentId = data["payment_id"];
            var order_id = data["order_id"];
            // The amount is parsed before the refund field is cleared, so a bad amount throws with
            // the previous result still in place; results are polled as RefundPaymentResponse.
            var amount = long.Parse(data["amount"]);
            cloverClient.currentRefundPaymentResponse = null;
            cloverClient.DoReturn(amount, order_id, paymentId);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/adjust-request")]
        public Task<ResponseModel> AdjustRequest([FormData] NameValueCollection data)
        {
            var amount = long.Parse(data["amount"]);
            var paymentId = data["payment_id"];
            var order_id = data["order_id"];
            // Clears the field read by TipAdjustAuthResponse polls before the adjustment is
            // started for the given payment id.
            cloverClient.currentTipAdjustAuthResponse = null;
            cloverClient.DoAdjust(amount, order_id, paymentId);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/retrieve-payment-request")]
        public Task<ResponseModel> RetrievePaymentRequest([FormData] NameValueCollection data)
        {
            // Only the ext field is read and passed on as-is; the result is polled under either
            // RetrieveResponse or RetrievePaymentResponse.
            var ext = data["ext"];
            cloverClient.currentRetrievePaymentResponse = null;
            cloverClient.DoRetrievePayment(ext);
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }


        [Route(HttpVerbs.Post, "/clover/closeout-request")]
        public Task<ResponseModel> CloseoutRequest()
        {
            // Closeout takes no input; clearing the stored result means CloseoutResponse polls
            // start out empty.
            cloverClient.currentCloseoutResponse = null;
            cloverClient.DoCloseOut();
            return Task.FromResult(new ResponseModel
            {
                result = "OK",
                message = ""
            });
        }

        [Route(HttpVerbs.Post, "/clover/print-request")]
        public async Task<ResponseModel> PrintRequest()
        {
            var m = await HttpContext.GetRequestDataAsync<PrintRequestModel>();
            // A body that deserializes to null gets Fail. Otherwise printing starts first, and the
            // drawer opens afterwards only when IsOpenCashDrawer is true.
            if (m != null)
            {
                cloverClient.DoPrint(m.Datas);
                if (m.IsOpenCashDrawer)
                {
                    cloverClient.DoOpenCashDrawer();
                }
                return new ResponseModel
                {
                    result = "OK",
                    message = ""
                };
            }

            return ResponseModel.Fail("Invalid data input");
        }


        [Route(HttpVerbs.Get, "/clover/disconnect-request")]
        public object DisconnectRequest()
        {
            // The route answers true either way and does not report whether the disconnect or
            // reset worked.
            cloverClient?.Disconnect();
            return true;
        }

        [Route(HttpVerbs.Get, "/clover/reset-request")]
        public object ResetRequest()
        {
            cloverClient?.ResetDevice();
            return true;
        }

        [Route(HttpVerbs.Get, "/clover/get-response")]
        public Task<ResponseModel> GetResponse([QueryField] string ResponseType)
        {
            BaseResponse response = null;
            // Names are matched case-sensitively. An unknown or missing name leaves response null,
            // so it is reported as "<name> is empty", exactly like a result still pending.
            switch (ResponseType)
            {
                case "SalesResponse":
                    response = cloverClient.currentSaleResponse;
                    break;
                case "AuthResponse":
                    response = cloverClient.currentAuthResponse;
                    break;
                case "TipAdjustAuthResponse":
                    response = cloverClient.currentTipAdjustAuthResponse;
                    break;
                case "VoidPaymentResponse":
                    response = cloverClient.currentVoidPaymentResponse;
                    break;
                case "RefundPaymentResponse":
                    response = cloverClient.currentRefundPaymentResponse;
                    break;
                case "CloseoutResponse":
                    response = cloverClient.currentCloseoutResponse;
                    break;
                case "RetrieveResponse":
                // Both names read the same retrieve field.
                case "RetrievePaymentResponse":
                    response = cloverClient.currentRetrievePaymentResponse;
                    break;
            }

            // Null means either that no result has been stored yet or that the name matched no
            // case; the message does not tell these apart.
            if (response == null)
            {
                return Task.FromResult(ResponseModel.Fail(ResponseType + " is empty"));

            }

            return Task.FromResult(ResponseModel.Success(response));
        }
    }
}
