using System.Collections.Generic;

namespace TelroZa.Core.Helpers;
public static class ObservableCollectionExtensions {
    /// <summary>
    /// Adds an item into a sorted list with the passed comparer, or default. Returns whether position in the sorted list is not the back-most position.
    /// </summary>
    public static bool AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null) {
        if (comparer == null) {
            comparer = Comparer<T>.Default;
        }

        int i = 0;
        // Stops at the first item that is not less, so a new item goes before items that compare
        // equal.
        while (i < list.Count && comparer.Compare(list[i], item) < 0) {
            i++;
        }
        list.Insert(i, item);
        // Returns false only when the item was appended at the end.
        return (i < (list.Count - 1));
    }
}
