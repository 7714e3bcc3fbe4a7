/*
 * A response with a code and a message; the generic subclass adds a typed Data payload.
 */
namespace Model
{
    public class CydeRioResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
    }

    public class CydeRioResponseData<T> : CydeRioResponse
    {
        public T Data { get; set; }
    }
}
