namespace GeneratedCommon {
	/// <summary>
	/// Where a resource is downloaded from.
	/// </summary>
	public interface IResourceInfo {
		string Url { get; }
	}
}
