/*
 * An ObservableCollection that makes bulk changes while a flag mutes the per-item
 * CollectionChanged events, then raises a single CollectionChanged event for the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeneratedCommon.Data {

	/// <summary>
	/// AddRange support collection
	/// </summary>
	public class RangeObservableCollection<T> : ObservableCollection<T>
	{
		private bool _suppressNotification = false;

		protected override void OnCollectionChanged( NotifyCollectionChangedEventArgs e ){
			if( ! _suppressNotification ) {
				base.OnCollectionChanged(e);
			}
		}

		public void AddRange( IEnumerable<T> list )
		{
			if( list == null )
				throw new ArgumentNullException("list");

			// While the flag is set, each Add still changes the list, but OnCollectionChanged
			// drops its event.
			_suppressNotification = true;

			foreach( var item in list )
			{
				Add(item);
			}
			_suppressNotification = false;
			// list is enumerated a second time here to build the reported items, so the event
			// carries whatever that second pass yields.
			OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add, list.ToArray() ) );
		}

		public void Reset( IEnumerable<T> list )
		{
			if( list == null )
				throw new ArgumentNullException("list");

			_suppressNotification = true;

			Clear();

			foreach( var item in list )
			{
				Add(item);
			}
			_suppressNotification = false;
			OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
		}

		public void RemoveIf( Func<T,bool> predicate ) {
			_suppressNotification = true;
			// Matches are collected into an array first, so removal does not change the collection
			// while it is being enumerated.
			var items = this.Where( predicate ).ToArray();
			foreach( var item in items ) {
				Remove( item );
			}
			_suppressNotification = false;
			// The removed items may lie apart, so no one index describes them: listeners get a Reset.
			OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
		}

		public void RemoveAll() {
			// The old items are captured before Clear, so the single Remove event can report them
			// starting at index 0.
			var arg = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, Items?.ToArray(), 0 );
			_suppressNotification = true;
			Clear();
			_suppressNotification = false;
			OnCollectionChanged( arg );
		}
	}
}
