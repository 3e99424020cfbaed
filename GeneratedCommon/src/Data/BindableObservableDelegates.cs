using System.ComponentModel;

namespace GeneratedCommon.Data {
	/// <summary>
	/// Chooses the PropertyChanged events that push a new value.
	/// </summary>
	public delegate bool BindableObservablePredicate( object sender, PropertyChangedEventArgs arg );

	/// <summary>
	/// Reads the value from the source; sender is null when the current value is read outside an event.
	/// </summary>
	public delegate TValue BindableObservableSelector<TValue>( INotifyPropertyChanged bindable, object sender );
}
