// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class HttpResult<T> : HttpResult
    {
        protected internal HttpResult(T value, bool success, string errorCode)
            : base(success, errorCode)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class HttpResult
    {
        /// <summary>
        /// Protected internal: only derived types or code in the same assembly can create a result,
        /// and Success and ErrorCode are fixed once constructed.
        /// </summary>
        protected internal HttpResult(bool success, string errorCode)
        {
            Success = success;
            ErrorCode = errorCode;
        }

        public bool Success { get; }

        public string ErrorCode { get; }
    }
}
