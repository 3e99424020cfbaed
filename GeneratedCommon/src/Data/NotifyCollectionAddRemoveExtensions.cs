/*
 * Wraps add/remove notifications and property-change notifications in observables and disposable
 * subscriptions. GetItemChanged wraps an INotifyCollectionAddRemove in ItemChangedObservable,
 * whose Subscribe attaches to ItemChanged and returns a Subscription that detaches the same
 * delegate. PropertyChangedSource sends its change notices only to the proxy given through
 * SetProxy, which is how BindableDictionary relays them. BindablePropertyChangedSource also raises
 * its own PropertyChanged. PropertyChangedSubscription removes a PropertyChanged handler on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Disposables;

namespace GeneratedCommon.Data {
	public static class NotifyCollectionAddRemoveExtensions {
		public static ItemChangedObservable<TValue> GetItemChanged<TValue>( this INotifyCollectionAddRemove<TValue> @this )
			=> new ItemChangedObservable<TValue>( @this );
	}

	/// <summary>
	/// INotifyCollectionAddRemove Observable
	/// </summary>
	public struct ItemChangedObservable<TValue> : IObservable<AddRemoveEventArgs<TValue>> {
		INotifyCollectionAddRemove<TValue> _target;

		internal ItemChangedObservable( INotifyCollectionAddRemove<TValue> target ) => _target = target;

		/// <summary>
		/// The handler is attached first; then, when invokeImmediately is set, each existing value
		/// is replayed to it as an Add.
		/// </summary>
		public Subscription Subscribe( IObserver<AddRemoveEventArgs<TValue>> observer, bool invokeImmediately = false ) {
			// One delegate instance is created and kept, so that Subscription can later remove
			// exactly this one.
			var handler = new Action<ChangeType, TValue>( ( t, v ) => observer.OnNext( new AddRemoveEventArgs<TValue>( t, v ) ) );
			_target.ItemChanged += handler;
			if( invokeImmediately ) {
				foreach( var item in _target.Values ) handler( ChangeType.Add, item );
			}
			return new Subscription( _target, handler );
		}
		public Subscription Subscribe( Action<ChangeType, TValue> handler, bool invokeImmediately = false ) {
			_target.ItemChanged += handler;
			if( invokeImmediately ) {
				foreach( var item in _target.Values ) handler( ChangeType.Add, item );
			}
			return new Subscription( _target, handler );
		}

		/// <summary>
		/// The interface path never replays existing values, since invokeImmediately defaults to
		/// false.
		/// </summary>
		IDisposable IObservable<AddRemoveEventArgs<TValue>>.Subscribe( IObserver<AddRemoveEventArgs<TValue>> observer ) => Subscribe( observer );


		/// <summary>
		/// Subscription
		/// </summary>
		public struct Subscription : IDisposable {
			readonly INotifyCollectionAddRemove<TValue> _target;
			readonly Action<ChangeType, TValue> _handler;

			internal Subscription( INotifyCollectionAddRemove<TValue> target, Action<ChangeType, TValue> handler ) {
				_target = target;
				_handler = handler;
			}

			/// <summary>
			/// Detaches the same delegate instance that Subscribe attached.
			/// </summary>
			public void Dispose() => _target.ItemChanged -= _handler;
		}
	}

	public readonly struct AddRemoveEventArgs<TValue> {
		public readonly ChangeType Type;
		public readonly TValue Value;

		public AddRemoveEventArgs( ChangeType type, TValue value ) {
			Type = type;
			Value = value;
		}

		// deconstruct
		public void Deconstruct( out ChangeType type, out TValue value ) {
			type = Type;
			value = Value;
		}
	}

	/// <summary>
	/// implements IPropertyChangedSource
	/// with proxy.
	/// </summary>
	public class PropertyChangedSource : IPropertyChangedSource {
		IPropertyChangedProxy _proxy;
		/// <summary>
		/// Only one proxy is held: a new call replaces it and null detaches it.
		/// </summary>
		void IPropertyChangedSource.SetProxy( IPropertyChangedProxy proxy ) => _proxy = proxy;

		protected virtual void OnPropertyChanged( PropertyChangedEventArgs args ) {
			// With no proxy set, a change notifies no one.
			_proxy?.OnPropertyChanged( this, args );
		}

		protected bool SetProperty<T>( ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null )
			=> this.SetProperty( ref storage, value, new PropertyChangedEventArgs( propertyName ) );

		protected bool SetProperty<T>( ref T storage, T value, PropertyChangedEventArgs e ) {
			if( EqualityComparer<T>.Default.Equals( storage, value ) ) return false;
			storage = value;
			OnPropertyChanged( e );
			return true;
		}
	}

	public class BindablePropertyChangedSource :PropertyChangedSource, INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The proxy is notified before direct PropertyChanged subscribers.
		/// </summary>
		protected override void OnPropertyChanged( PropertyChangedEventArgs args ) {
			base.OnPropertyChanged( args );
			PropertyChanged?.Invoke( this, args );
		}
	}

	public readonly struct PropertyChangedSubscription : IDisposable {
		readonly INotifyPropertyChanged _source;
		readonly PropertyChangedEventHandler _handler;

		public PropertyChangedSubscription( INotifyPropertyChanged source, PropertyChangedEventHandler handler )
			=>(_source, _handler) = (source, handler);

		public void Dispose(){  
			// A default instance has a null source, so disposing it does nothing.
			if( _source != null ) _source.PropertyChanged -= _handler;
		}
	}
}
