namespace GeneratedCommon {
	/// <summary>
	/// Where a resource is downloaded from, what it is, and where its cached copy is kept.
	/// </summary>
	public interface IResourceInfo {
		string Url { get; }
		/// <summary>
		/// MIME type; it chooses the loader (image/png, application/vnd.unity, application/octet-stream...).
		/// </summary>
		string ContentType { get; }
		/// <summary>
		/// Path of the cached copy, relative to the storage that caches it.
		/// </summary>
		string Path { get; }
	}

	/// <summary>
	/// A plain IResourceInfo, as the game's resource table gives it.
	/// </summary>
	public class ResourceInfo : IResourceInfo {
		public string Url { get; }
		public string ContentType { get; }
		public string Path { get; }

		public ResourceInfo( string url, string contentType, string path ) {
			Url = url;
			ContentType = contentType;
			Path = path;
		}

		public override string ToString() => $"{Path} ({ContentType}) <- {Url}";
	}
}
