using System;
using System.Collections.Generic;

namespace GeneratedCommon.Data {
	public enum ChangeType {
		Add,
		Remove,
		StartBulkUpdate,
		EndBulkUpdate,
	}

	/// <summary>
	/// Raises ItemChanged for each value added or removed; Values is the current content.
	/// </summary>
	public interface INotifyCollectionAddRemove<TValue> {
		event Action<ChangeType, TValue> ItemChanged;
		IEnumerable<TValue> Values { get; }
	}
}
