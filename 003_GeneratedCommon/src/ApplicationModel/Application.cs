using System;

namespace GeneratedCommon.ApplicationModel {
	/// <summary>
	/// The running application: where exceptions that no caller awaits are reported.
	/// </summary>
	public class Application {
		public static Application Current { get; set; } = new Application();

		/// <summary>
		/// Raised for each reported exception; without a handler the exception is written to the error output.
		/// </summary>
		public event Action<Exception> UnhandledException;

		public virtual void ReportUnhandledException( Exception ex ) {
			var handler = UnhandledException;
			if( handler != null ) handler( ex );
			else Console.Error.WriteLine( ex );
		}
	}
}
