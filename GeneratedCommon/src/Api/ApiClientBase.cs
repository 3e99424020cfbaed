using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Serialization;

namespace GeneratedCommon.Api {
	/// <summary>
	/// Posts requests to the game's server under a base URL and reads the replies, both through the serializer.
	/// </summary>
	public class ApiClientBase {
		readonly HttpClient _http;
		readonly ISerializerFactory _serializer;

		public ApiClientBase( Uri baseUrl, ISerializerFactory serializer ) {
			_http = new HttpClient { BaseAddress = baseUrl };
			_serializer = serializer;
		}

		/// <summary>
		/// Posts the request to the path under the base URL; a status other than success throws HttpRequestException.
		/// </summary>
		public async Task<TResponse> PostAsync<TResponse>( string path, object request, CancellationToken ct ) {
			var content = new ByteArrayContent( _serializer.SerializeToBytes( request ) );
			content.Headers.ContentType = new MediaTypeHeaderValue( "application/json" );
			using( var response = await _http.PostAsync( path, content, ct ).ConfigureAwait( false ) ) {
				response.EnsureSuccessStatusCode();
				var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait( false );
				return _serializer.DeserializeFromBytes<TResponse>( body );
			}
		}
	}
}
