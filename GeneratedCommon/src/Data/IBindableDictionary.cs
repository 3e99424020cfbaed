using System;
using System.ComponentModel;

namespace GeneratedCommon.Data {
	/// <summary>
	/// Dictionary whose items forward their changes through the dictionary while they are held.
	/// </summary>
	public interface IBindableDictionary<TKey, TValue>
		: INotifyCollectionAddRemove<TValue>, IPropertyChangedProxy, INotifyPropertyChanged, IDisposable
		where TValue : IPropertyChangedSource {
		bool TryGetValue( TKey key, out TValue value );
	}
}
