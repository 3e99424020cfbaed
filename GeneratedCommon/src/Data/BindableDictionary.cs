/*
 * A dictionary whose values report being added and removed, and whose values' property changes are
 * forwarded through the dictionary. Adding raises ItemChanged with Add and then calls
 * SetProxy(this) on the value. From then on, the value's change notices reach the explicit
 * IPropertyChangedProxy member and leave as the dictionary's PropertyChanged, with the value as
 * sender. Removing detaches the proxy first and then raises Remove. The extension class reads a
 * value, or null or default, without throwing on a missing key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeneratedCommon.Data {
	public class BindableDictionary<TKey, TValue> 
		: IBindableDictionary<TKey,TValue>
		where TValue : IPropertyChangedSource {
		private Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

		public IEnumerable<TKey> Keys => _dictionary.Keys;
		public IEnumerable<TValue> Values => _dictionary.Values;

		public bool TryGetValue( TKey key, out TValue value )=>_dictionary.TryGetValue( key, out value );

		public void Add( TKey key, TValue value ) {
			_dictionary.Add( key, value );
			OnAdd( value );
		}

		/// <summary>
		/// When the key is missing, value stays default, no event is raised and that default is
		/// returned.
		/// </summary>
		public TValue Remove( TKey key ){
			if( TryGetValue( key, out TValue value ) ) OnRemove( value );
			_dictionary.Remove(key);
			return value;
		}

		public void Clear() {
			foreach( var value in _dictionary.Values ) OnRemove( value );
			_dictionary.Clear();
		}

		public TValue this[ TKey key ] { 
			get => _dictionary[ key ];
			set{
				// Replacing an existing key raises Remove for the old value before Add for the new
				// one, even when both are the same object.
				if( TryGetValue( key, out TValue removed ) ) OnRemove( removed );
				_dictionary[ key ] = value;
				OnAdd( value );
			}
		}

		public void StartBulkUpdate() {
			ItemChanged?.Invoke( ChangeType.StartBulkUpdate, default(TValue) );
		}

		public void EndBulkUpdate() {
			ItemChanged?.Invoke( ChangeType.EndBulkUpdate, default(TValue) );
		}

		private void OnAdd( TValue value ) {
			ItemChanged?.Invoke( ChangeType.Add, value );
			value.SetProxy( this );
		}

		private void OnRemove( TValue value ) {
			value.SetProxy( null );
			ItemChanged?.Invoke( ChangeType.Remove, value );
		}

		// INotifyCollectionAddRemove

		public event Action<ChangeType, TValue> ItemChanged;

		// IPropertyChangedProxy
		void IPropertyChangedProxy.OnPropertyChanged( object sender, PropertyChangedEventArgs args ) {
			PropertyChanged?.Invoke( sender, args );
		}

		// INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Unlike Clear, this detaches proxies without raising Remove events.
		/// </summary>
		public void Dispose() {
			foreach( var value in _dictionary.Values ) value.SetProxy( null );
			_dictionary.Clear();
			PropertyChanged = null;
		}
	}

	public static class BindableDictionaryExtensions {
		public static TValue? GetValueOrNull<TKey, TValue>( this IBindableDictionary<TKey,TValue> d,TKey key ) where TValue: struct, IPropertyChangedSource {
			if( !d.TryGetValue( key, out var x ) ) return null;
			return x;
		}

		public static TValue GetValueOrDefault<TKey, TValue>( this IBindableDictionary<TKey, TValue> d, TKey key ) where TValue : IPropertyChangedSource {
			if( !d.TryGetValue( key, out var x ) ) return default(TValue);
			return x;
		}
	}
}
