/*
 * Defines the response envelope used across the model. Response holds a ResponseCode and a
 * message, ResponseData adds an untyped Result, and PaymentResponseData adds an ErrorCode string
 * on top of that.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Model
{
    public class Response
    {
        public ResponseCode ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
    }

    public class PaymentResponseData: ResponseData
    {
        public string ErrorCode { get; set; }
    }
}
