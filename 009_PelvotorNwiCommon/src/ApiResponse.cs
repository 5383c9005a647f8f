/*
 * Wraps a call's outcome as a status together with either data or an exception.
 */
using System;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ApiResponse<T>
    {
        public ResponseStatus Status { get; set; }

        public T Data { get; set; }

        public Exception Exception { get; set; }

        private ApiResponse(ResponseStatus status, T data, Exception exception)
        {
            Status = status;
            Data = data;
            Exception = exception;
        }

        public ApiResponse(ResponseStatus status) : this(status, default(T), null) { }

        /// <summary>
        /// An exception gives Failed with default Data, and data gives Success with a null
        /// Exception. The status-only form leaves Data default and Exception null.
        /// </summary>
        public ApiResponse(Exception exception) : this(ResponseStatus.Failed, default(T), exception) { }

        public ApiResponse(T data) : this(ResponseStatus.Success, data, null) { }
    }
}
