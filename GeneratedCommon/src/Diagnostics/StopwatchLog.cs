/*
 * Records lap times: each Log call appends a numbered line with the time since the previous Log or
 * construction, an optional key and the wall-clock time, then restarts the stopwatch.
 */
using System.Diagnostics;
using System.Text;
using System;

namespace GeneratedCommon.Diagnostics {
	/// <summary>
	/// Log stopwatch event
	/// </summary>
	public class StopwatchLog{
		private Stopwatch _sw;
		private int _count;
		private StringBuilder _sb;

		public StopwatchLog() {
			_sw = new Stopwatch();
			_sw.Start();
			_count = 0;
			_sb = new StringBuilder();
		}

		public void Log( string key = null ) {
			_sw.Stop();
			_count++;
			_sb.AppendLine( $"({_count}{(key!=null ? "/" + key : "" )}) {_sw.Elapsed} / {DateTime.Now}" );
			_sw.Reset();
			_sw.Start();
		}

		public string Result => _sb.ToString();
	}
}
