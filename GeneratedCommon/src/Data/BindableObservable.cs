/*
 * Adapts an INotifyPropertyChanged source into an IObservable. A predicate picks which
 * PropertyChanged events matter, and a selector turns the source and the event sender into the
 * pushed value. Subscribing can push the current value first. It then attaches a handler to the
 * source and returns a PropertyChangedSubscription that detaches it on Dispose. The extension
 * class also offers a plain Subscribe that attaches a raw handler the same way.
 */
using System;
using System.ComponentModel;

namespace GeneratedCommon.Data {
	/// <summary>
	/// Observable for INotifyPropertyChanged
	/// </summary>
	public struct BindableObservable<TValue> : IObservable<TValue> {
		readonly INotifyPropertyChanged _source;
		readonly BindableObservablePredicate _predicate;
		readonly BindableObservableSelector<TValue> _selector;

		public BindableObservable( INotifyPropertyChanged source, BindableObservablePredicate predicate, BindableObservableSelector<TValue> selector ) {
			_source = source;
			_predicate = predicate ?? throw new ArgumentNullException( nameof( predicate ) );
			_selector = selector ?? throw new ArgumentNullException( nameof( selector ) );
		}

		/// <summary>
		/// Reads the current value by calling the selector with a null sender, the same call used
		/// for the immediate push on subscribe.
		/// </summary>
		public TValue Value => _selector( _source, null ); // call current value

		public PropertyChangedSubscription Subscribe( IObserver<TValue> observer, bool invokeImmediately = true ) {
			// The fields are copied into locals because a lambda inside a struct member cannot
			// reference this.
			var source = _source;
			var predicate = _predicate;
			var selector = _selector;
			// With invokeImmediately, the observer gets the current value before the handler is
			// attached, so it never misses the starting state.
			if( invokeImmediately ) observer.OnNext( selector( source, null ) );
			PropertyChangedEventHandler handler = ( object sender, PropertyChangedEventArgs arg ) => {
				if( predicate( sender, arg ) ) {
					// The selector receives the event sender, which can differ from the source
					// when the source relays changes of other objects.
					observer.OnNext( selector( source, sender ) );
				}
			};
			source.PropertyChanged += handler;
			return new PropertyChangedSubscription( source, handler );
		}

		public PropertyChangedSubscription Subscribe( Action<TValue> onNext, bool invokeImmediately = true ) {
			var source = _source;
			var predicate = _predicate;
			var selector = _selector;
			if( invokeImmediately ) onNext( selector( source, null ) );
			PropertyChangedEventHandler handler = ( object sender, PropertyChangedEventArgs arg ) => {
				if( predicate( sender, arg ) ) {
					onNext( selector( source, sender ) );
				}
			};
			source.PropertyChanged += handler;
			return new PropertyChangedSubscription( source, handler );
		}

		/// <summary>
		/// The interface path always subscribes with an immediate push of the current value.
		/// </summary>
		IDisposable IObservable<TValue>.Subscribe( IObserver<TValue> observer ) => Subscribe( observer );
	}

	public static class BindableObservableExtensions {
		// 値をとるキー
		static bool ArgPredicate( this PropertyChangedEventArgs x, object sender, PropertyChangedEventArgs arg ) => arg == x;

		// propertyName をキーにする
		static bool NamePredicate( this string name, object sender, PropertyChangedEventArgs arg ) => arg.PropertyName == name;

		// funcを使って conditionに以降するときに使う

		static bool Convert( this Func<PropertyChangedEventArgs, bool> x, object sender, PropertyChangedEventArgs arg ) => x( arg );
		static TValue Convert<TBindable, TValue>( this Func<TBindable, object, TValue> x, INotifyPropertyChanged bindable, object sender ) => x( (TBindable)bindable, sender );
		static TValue Convert<TBindable, TValue>( this Func<TBindable, TValue> x, INotifyPropertyChanged bindable, object sender ) => x( (TBindable)bindable );


		// Subscribe & PropertyChangedEventHandler
		public static PropertyChangedSubscription Subscribe( this INotifyPropertyChanged @this, PropertyChangedEventHandler handler ) {
			@this.PropertyChanged += handler;
			return new PropertyChangedSubscription( @this, handler );
		}
	}
}
