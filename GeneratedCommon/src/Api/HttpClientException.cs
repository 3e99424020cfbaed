using System;

namespace GeneratedCommon.Api {
	public enum HttpClientExceptionType {
		/// <summary>
		/// The server answered with a status other than the expected one.
		/// </summary>
		UnknownErrorStatus,
		/// <summary>
		/// No answer came: the network can't be reached.
		/// </summary>
		NoNetWork,
	}

	/// <summary>
	/// A failed HTTP request; CanRetry tells whether trying again may succeed.
	/// </summary>
	public class HttpClientException : Exception {
		public string Url { get; }
		public HttpClientExceptionType Type { get; }
		public bool CanRetry { get; }

		public HttpClientException( string message, string url, HttpClientExceptionType type, Exception innerException, bool canRetry )
			: base( message, innerException ) {
			Url = url;
			Type = type;
			CanRetry = canRetry;
		}
	}
}
