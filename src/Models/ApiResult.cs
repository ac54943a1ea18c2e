/*
 * Result wrapper for API calls: Status flags success, Message carries the failure reason, and the
 * generic subclass adds a typed payload. The static Ok and Fail factories fill these consistently
 * and leave Message null on success.
 */
namespace Lantatro.App.Models
{
    public class ApiResult
    {
        public bool Status { get; set; }
        public string Message { get; set; }

        public static ApiResult Fail(string message)
        {
            return new ApiResult
            {
                Status = false,
                Message = message
            };
        }

        /// <summary>
        /// Data is default(T) on failure, such as null for classes or 0 for int.
        /// </summary>
        public static ApiResult<T> Fail<T>(string message)
        {
            return new ApiResult<T>
            {
                Status = false,
                Message = message,
                Data = default(T),
            };
        }

        public static ApiResult Ok()
        {
            return new ApiResult
            {
                Status = true,
                Message = null,
            };
        }

        public static ApiResult<T> Ok<T>(T value)
        {
            return new ApiResult<T>
            {
                Status = true,
                Message = null,
                Data = value,
            };
        }
    }

    public class ApiResult<T> : ApiResult
    {
        public T Data { get; set; }

    }
}
