/*
 * Serializes values to UTF-8 JSON bytes and reads them back; the bytes are decoded to text before
 * Newtonsoft.Json parses them.
 */
using System.Text;
using Newtonsoft.Json;

namespace GeneratedCommon.Serialization {
	/// <summary>
	/// ISerializerFactory on Newtonsoft.Json: UTF-8 JSON.
	/// </summary>
	public class JsonSerializerFactory : ISerializerFactory {
		public byte[] SerializeToBytes( object value ) => Encoding.UTF8.GetBytes( JsonConvert.SerializeObject( value ) );

		public T DeserializeFromBytes<T>( byte[] data ) => DeserializeFromString<T>( Encoding.UTF8.GetString( data ) );

		public T DeserializeFromString<T>( string text ) => JsonConvert.DeserializeObject<T>( text );
	}
}
