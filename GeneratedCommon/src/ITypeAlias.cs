namespace GeneratedCommon {
	/// <summary>
	/// A type that stands for a value of another type, such as an id.
	/// </summary>
	public interface ITypeAlias<T> {
		T Value { get; }
	}
}
