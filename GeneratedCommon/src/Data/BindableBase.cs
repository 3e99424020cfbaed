/*
 * Raises PropertyChanged when a property setter stores a new value. SetProperty compares old and
 * new with the default equality comparer, writes the field and then notifies through the virtual
 * OnPropertyChanged, so a subclass can intercept every change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;

namespace GeneratedCommon.Data {
	public class BindableBase : INotifyPropertyChanged, IDisposable {
		public event PropertyChangedEventHandler PropertyChanged;

		protected PropertyChangedEventHandler _PropertyChanged => PropertyChanged;

		protected bool SetProperty<T>( ref T storage, T value, [CallerMemberName] string propertyName = null )
			=> this.SetProperty( ref storage, value, new PropertyChangedEventArgs( propertyName ) );

		protected void OnPropertyChanged( string propertyName ) => OnPropertyChanged( new PropertyChangedEventArgs( propertyName ) );

		protected bool SetProperty<T>( ref T storage, T value, PropertyChangedEventArgs e ) {
			if( EqualityComparer<T>.Default.Equals( storage, value ) ) return false;
			storage = value;
			OnPropertyChanged( e );
			return true;
		}

		protected virtual void OnPropertyChanged( PropertyChangedEventArgs e ) {
			_PropertyChanged?.Invoke( this, e );
		}

		/// <summary>
		/// Dispose drops every subscriber by clearing the event, so later changes notify no one.
		/// </summary>
		public virtual void Dispose()  => PropertyChanged = null;
	}
}
