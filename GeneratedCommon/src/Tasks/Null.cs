namespace GeneratedCommon.Tasks {
	/// <summary>
	/// The value of a notification that carries nothing; always passed as null.
	/// </summary>
	public sealed class Null {
		Null() { }
	}
}
