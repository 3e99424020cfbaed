using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GeneratedCommon.Api {
	/// <summary>
	/// The requests made at start: the current master version, then the masters missing from the cache.
	/// </summary>
	public class InitApi {
		const string MasterVersionPath = "master/version";
		const string MastersPath = "master/data";

		readonly ApiClientBase _client;

		public InitApi( ApiClientBase client ) {
			_client = client;
		}

		public Task<GetMasterVersionResponse> GetMasterVersionAsync( CancellationToken ct )
			=> _client.PostAsync<GetMasterVersionResponse>( MasterVersionPath, new object(), ct );

		public Task<GetMastersResponse> GetMastersAsync( GetMastersOption option, CancellationToken ct )
			=> _client.PostAsync<GetMastersResponse>( MastersPath, option, ct );
	}

	public class MasterVersion {
		public string Version { get; set; }
	}

	public class GetMasterVersionResponse {
		public MasterVersion MasterVersion { get; set; }
	}

	/// <summary>
	/// Which masters to send, by name.
	/// </summary>
	public class GetMastersOption {
		public string[] Names { get; }

		public GetMastersOption( string[] names ) {
			Names = names;
		}
	}

	/// <summary>
	/// Each requested master's JSON text by its name.
	/// </summary>
	public class GetMastersResponse {
		public Dictionary<string, string> Masters { get; set; }
	}
}
