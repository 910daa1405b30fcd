/*
 * Holds a status code, message and optional payload for an API reply. Populate overwrites all
 * three and returns the same instance so calls can be chained, and the two-argument forms leave
 * the payload null.
 */
namespace DSARestService
{
    public class ApiResponse
    {
        public int StatusCode { get; set; }

        public string Message { get; set; }

        public object Response { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(int statusCode, string message) : this(statusCode, message, null)
        {
        }

        public ApiResponse(int statusCode, string message, object body)
        {
            Populate(statusCode, message, body);
        }

        public ApiResponse Populate(int statusCode, string message)
        {
            return Populate(statusCode, message, null);
        }

        public ApiResponse Populate(int statusCode, string message, object body)
        {
            StatusCode = statusCode;
            Message = message;
            Response = body;
            return this;
        }
    }
}
