/*
 * Keeps one shared connection to a Clover payment device and the latest state it reported. Connect
 * builds a USB or WebSocket connector, registers this object as its listener and starts it; the Do
 * methods then send requests through that connector. The SDK answers through the listener
 * callbacks, which set the connection and pairing flags, store the latest response of each kind in
 * public fields, and save successful sales and auths through PaymentService. Connect must run
 * before any Do call, because the Do methods use cloverConnector without a null check.
 */
using System.Collections.Generic;
using com.clover.remotepay.sdk;
using SoldaNex.app.models;
using SoldaNex.app.services;

namespace SoldaNex.Clover
{
    class CloverConnectorClient : ICloverConnectorListener
    {
        /// <summary>
        /// The single instance that GetInstance returns, so callers and the SDK callbacks read and
        /// write the same fields.
        /// </summary>
        private static readonly CloverConnectorClient instance = new CloverConnectorClient();

        public ICloverConnector cloverConnector;
        public bool DeviceConnected;
        public bool DeviceReady;
        public DevicePairingStateModel DevicePairingState;
        public string DevicePairingCode;

        /// <summary>
        /// Each field holds the latest response of its kind and is overwritten only by the matching
        /// callback, so it stays readable until the next response of that kind arrives.
        /// </summary>
        public SaleResponse currentSaleResponse;
        public AuthResponse currentAuthResponse;
        public TipAdjustAuthResponse currentTipAdjustAuthResponse;
        public VoidPaymentResponse currentVoidPaymentResponse;
        public RefundPaymentResponse currentRefundPaymentResponse;
        public RetrievePaymentResponse currentRetrievePaymentResponse;
        public CloseoutResponse currentCloseoutResponse;

        public static CloverConnectorClient GetInstance() => instance;

        public void Connect(string endpoint)
        {
            // The old connector is disposed first so that a reconnect replaces it rather than
            // leaving it open. The exact string "USB" picks USB, and any other value is used as a
            // WebSocket endpoint.
            cloverConnector?.Dispose();
            CloverDeviceConfiguration config = endpoint == "USB"
                ? new USBCloverDeviceConfiguration()
                : new WebSocketCloverDeviceConfiguration(endpoint, OnPairingCode, OnPairingSuccess);
            cloverConnector = CloverConnectorFactory.createICloverConnector(config);
            // The listener is registered before InitializeConnection so that connection and
            // pairing callbacks raised while starting reach this object.
            cloverConnector.AddCloverConnectorListener(this);
            cloverConnector.InitializeConnection();
        }

        public void DoSale(long amount, string orderId) => cloverConnector.Sale(new SaleRequest { Amount = amount, ExternalId = orderId });

        public void DoAuth(long amount, string orderId) => cloverConnector.Auth(new AuthRequest { Amount = amount, ExternalId = orderId });

        public void DoAdjust(long amount, string orderId, string paymentId) => cloverConnector.TipAdjustAuth(new TipAdjustAuthRequest { TipAmount = amount, OrderId = orderId, PaymentId = paymentId });

        public void DoVoid(string orderId, string paymentId) => cloverConnector.VoidPayment(new VoidPaymentRequest { OrderId = orderId, PaymentId = paymentId });

        public void DoReturn(long amount, string orderId, string paymentId) => cloverConnector.RefundPayment(new RefundPaymentRequest { Amount = amount, OrderId = orderId, PaymentId = paymentId });

        public void DoRetrievePayment(string externalPaymentId) => cloverConnector.RetrievePayment(new RetrievePaymentRequest { ExternalPaymentId = externalPaymentId });

        public void DoCloseOut() => cloverConnector.Closeout(new CloseoutRequest());

        public void DoPrint(List<string> lines) => cloverConnector.PrintText(lines);

        public void DoOpenCashDrawer() => cloverConnector.OpenCashDrawer(new OpenCashDrawerRequest());

        public void Disconnect()
        {
            cloverConnector?.Dispose();
            // Setting the field to null makes the null-conditional calls in Connect and
            // ResetDevice skip it later.
            cloverConnector = null;
        }

        public void ResetDevice() => cloverConnector?.ResetDevice();

        private void OnPairingCode(string code)
        {
            DevicePairingCode = code;
            // The code is kept on its own and inside the user message; for example, code 042917
            // gives "Enter the code 042917 on the device".
            DevicePairingState = new DevicePairingStateModel { State = "PAIRING_CODE", Message = "Enter the code " + code + " on the device" };
        }

        private void OnPairingSuccess() => DevicePairingState = new DevicePairingStateModel { State = "PAIRED", Message = "Paired with the device" };

        public void OnDeviceConnected() => DeviceConnected = true;

        public void OnDeviceReady() => DeviceReady = true;

        /// <summary>
        /// A disconnect clears both flags, so the device is not shown as ready until it reports
        /// connected and ready again.
        /// </summary>
        public void OnDeviceDisconnected() => DeviceConnected = DeviceReady = false;

        public void OnSaleResponse(SaleResponse response)
        {
            currentSaleResponse = response;
            // Only successful sales are saved, tagged "sale"; a failed response is still stored
            // for callers to read.
            if (response.Success)
            {
                PaymentService.Save(response.Payment, "sale");
            }
        }

        public void OnAuthResponse(AuthResponse response)
        {
            currentAuthResponse = response;
            if (response.Success)
            {
                PaymentService.Save(response.Payment, "auth");
            }
        }

        /// <summary>
        /// Tip adjusts, voids, refunds and retrievals are only stored here and not written to the
        /// database, so a saved row keeps its original tip and result.
        /// </summary>
        public void OnTipAdjustAuthResponse(TipAdjustAuthResponse response) => currentTipAdjustAuthResponse = response;

        public void OnVoidPaymentResponse(VoidPaymentResponse response) => currentVoidPaymentResponse = response;

        public void OnRefundPaymentResponse(RefundPaymentResponse response) => currentRefundPaymentResponse = response;

        public void OnRetrievePaymentResponse(RetrievePaymentResponse response) => currentRetrievePaymentResponse = response;

        public void OnCloseoutResponse(CloseoutResponse response) => currentCloseoutResponse = response;
    }
}
