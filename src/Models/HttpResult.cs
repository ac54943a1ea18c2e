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
}
