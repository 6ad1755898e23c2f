/*
 * Response envelope with a result code, a message and a payload, created through two static
 * factories.
 */
using System;

namespace SoldaNex.app.models
{
    class ResponseModel
    {
        public string result { get; set; }
        public string message { get; set; }
        public Object data { get; set; }

        /// <summary>
        /// Produces result "FAIL" with the given message and no payload.
        /// </summary>
        public static ResponseModel Fail(string message)
        {
            return new ResponseModel
            {
                result = "FAIL",
                message = message,
                data = null
            };
        }

        /// <summary>
        /// Leaves the message empty, so callers tell outcomes apart by result being "OK" or "FAIL".
        /// </summary>
        public static ResponseModel Success(Object data)
        {
            return new ResponseModel
            {
                result = "OK",
                message = "",
                data = data
            };
        }
    }
}
