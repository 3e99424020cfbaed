using System.ComponentModel;

namespace GeneratedCommon.Data {
	/// <summary>
	/// An item that raises its property changes through the proxy that holds it.
	/// </summary>
	public interface IPropertyChangedSource {
		void SetProxy( IPropertyChangedProxy proxy );
	}

	public interface IPropertyChangedProxy {
		void OnPropertyChanged( object sender, PropertyChangedEventArgs args );
	}
}
