using System;

namespace WelneLio.Loader
{
    /// <summary>
    /// A resource could not be loaded and no more retries were made.
    /// </summary>
    public class ResourceLoaderException : Exception
    {
        public string Url { get; }

        public ResourceLoaderException(string message, string url, Exception innerException) : base(message, innerException)
        {
            Url = url;
        }
    }

    /// <summary>
    /// What the confirm-retry callback is asked about: the failure, the resource's Url, and how many times the user was asked for it.
    /// </summary>
    public class ConfirmRetryArg
    {
        public Exception Exception { get; }
        public string Url { get; }
        /// <summary>
        /// A message to show; the exception's message when none was given.
        /// </summary>
        public string Message { get; }
        public int RetryCount { get; }

        public ConfirmRetryArg(Exception exception, string url, string message, int retryCount)
        {
            Exception = exception;
            Url = url;
            Message = message ?? exception?.Message;
            RetryCount = retryCount;
        }
    }
}
