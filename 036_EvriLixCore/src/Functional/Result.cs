/*
 * Result types that report success or failure without exceptions, through a flag, an error message
 * and an integer code, plus a value in the generic subclass. Instances come from the static Ok and
 * Fail factories, which set code 0 for success and -1 unless a code is passed. Properties are set
 * only in constructors, and WrapInTask returns a completed task for async signatures.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Core.Extensions;

namespace EvriLix.Core.Functional
{
    public class Result
    {
        protected const int DefaultErrorCode = -1;
        protected const int DefaultSuccessCode = 0;
        
        [JsonConstructor]
        protected Result(bool success, string error, int errorCode = DefaultSuccessCode)
        {
            // A successful result with a non-empty message is rejected through Guard; failures may
            // have an empty message, as Fail() does.
            Guard.IsFalse(success && !string.IsNullOrEmpty(error), $"Success result is not allowed to have an error! Error message: {error}");
            Success = success;
            // A null error becomes an empty string, so Error is never null.
            Error = error ?? string.Empty;
            ErrorCode = errorCode;
        }

        [JsonProperty]
        public bool Success { get; }

        [JsonProperty]
        public string Error { get; }
        
        public int ErrorCode { get; }

        public static Result Create(bool success) => success ? Ok() : Fail();

        public Task<Result> WrapInTask()
        {
            return Task.FromResult(this);
        }
        
        public static Result Fail(string message = "") => new Result(false, message, DefaultErrorCode);

        public static Result Fail(System.Exception ex) => new Result(false, ex.Message, DefaultErrorCode);

        public static Result<T> Fail<T>(string message = "") => new Result<T>(default(T), false, message, DefaultErrorCode);

        public static Result<T> Fail<T>(System.Exception ex) => new Result<T>(default(T), false, ex.Message, DefaultErrorCode);

        /// <summary>
        /// Carries a failure over to a typed result, keeping its message and code:
        /// Fail&lt;int&gt;(Result.Fail("x")) gives Error "x", code -1, Value 0. Passing a
        /// successful result yields a failure with an empty message.
        /// </summary>
        public static Result<T> Fail<T>(Result result) => new Result<T>(default(T), false, result.Error, result.ErrorCode);

        public static Result<T> Fail<T>(string message, T value) => new Result<T>(value, false, message, DefaultErrorCode);

        public static Result<T> Fail<T>(string message, int errorCode) => new Result<T>(default(T), false, message, errorCode);

        public static Result<T> Fail<T>(string message, int errorCode, T value) => new Result<T>(value, false, message, errorCode);

        public static Result Ok() => new Result(true, string.Empty);

        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, string.Empty);

        public static Result<T> Ok<T>() => new Result<T>(default(T), true, string.Empty);
    }

    public class Result<T> : Result
    {
        public Result(T value, bool success, string error = null, int errorCode = DefaultSuccessCode) : base(success, error, errorCode)
        {
            Value = value;
        }

        public T Value { get; private set; }
        
        /// <summary>
        /// Hides the base method rather than overriding it, so a Result&lt;T&gt; held in a Result
        /// variable returns Task&lt;Result&gt; instead.
        /// </summary>
        public new Task<Result<T>> WrapInTask()
        {
            return Task.FromResult(this);
        }
    }
}
