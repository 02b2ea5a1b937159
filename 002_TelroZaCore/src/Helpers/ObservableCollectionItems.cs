/*
 * Extends ObservableCollection with a forced reset notification and bulk removal, either by
 * predicate or by a given list of items.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace TelroZa.Core.Helpers;

public class ObservableCollectionItems<T> : System.Collections.ObjectModel.ObservableCollection<T> {
	public void Refresh() {
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	public void RemoveAll(Func<T, bool> f) {
		int i = 0;
		while (i < Count) {
			// The index advances only when nothing was removed, since a removal shifts the next
			// item into position i.
			if (f(this[i]))
				base.Remove(this[i]);
			else
				i++;
		}
	}

    public void RemoveAll(System.Collections.Generic.IEnumerable<T> collection)
    {
		// The copy lets the caller pass this collection itself without it changing while
		// enumerated.
		foreach (var item in collection.ToList()) {
			base.Remove(item);
		}
    }
}
