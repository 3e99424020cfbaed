namespace GeneratedCommon.Serialization {
	/// <summary>
	/// Turns save data, masters and API messages into bytes or text and back.
	/// </summary>
	public interface ISerializerFactory {
		byte[] SerializeToBytes( object value );
		T DeserializeFromBytes<T>( byte[] data );
		T DeserializeFromString<T>( string text );
	}
}
