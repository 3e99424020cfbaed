using System;

namespace GeneratedCommon.ApplicationModel {
	/// <summary>
	/// The running application: where exceptions that no caller awaits are reported.
	/// </summary>
	public class Application {
		public static Application Current { get; } = new Application();

		/// <summary>
		/// Writes the exception to the error output.
		/// </summary>
		public void ReportUnhandledException( Exception ex ) => Console.Error.WriteLine( ex );
	}
}
