using System.Text;
using Newtonsoft.Json;

namespace GeneratedCommon.Serialization {
	/// <summary>
	/// ISerializerFactory on Newtonsoft.Json: UTF-8 JSON.
	/// </summary>
	public class JsonSerializerFactory : ISerializerFactory {
		public byte[] SerializeToBytes( object value ) => Encoding.UTF8.GetBytes( JsonConvert.SerializeObject( value ) );

		/// <summary>
		/// Trailing zero bytes are left out: the save data's decryption pads with them.
		/// </summary>
		public T DeserializeFromBytes<T>( byte[] data ) {
			var length = data.Length;
			while( length > 0 && data[length - 1] == 0 ) length--;
			return DeserializeFromString<T>( Encoding.UTF8.GetString( data, 0, length ) );
		}

		public T DeserializeFromString<T>( string text ) => JsonConvert.DeserializeObject<T>( text );
	}
}
