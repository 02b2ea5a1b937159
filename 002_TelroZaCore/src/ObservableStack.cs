using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TelroZa.Core
{
    /// <summary>
    /// The top of the stack is index 0, so Push inserts at the front and Pop removes from the
    /// front.
    /// </summary>
    public class ObservableStack<T> : ObservableCollection<T> where T : class
    {
        public delegate void BeforeAction(T item, StackOperationType action);

        public enum StackOperationType
        {
            Pop,
            Push
        }

        public event BeforeAction OnBeforeAction;

        // Remove and Returns the object at the beginning of the Observable<T>.
        public T Pop()
        {
            if (Count == 0)
            {
                return null;
            }

            T obj = this[0];

            // Handlers run before removal and see the item still in the collection.
            OnBeforeAction?.Invoke(obj, StackOperationType.Pop);

            RemoveAt(0);
            return obj;
        }

        // Returns the object at the beginning of the Observable<T> without removing it.
        public T Peek()
        {
            if (Count == 0)
            {
                return null;
            }

            return this[0];
        }

        // Pushes an object to the beginning of the Observable<T>.
        public void Push(T item)
        {
            // Handlers run before the item is added.
            OnBeforeAction?.Invoke(item, StackOperationType.Push);

            InsertItem(0, item);
        }

        // Pop items until item is on top, or the stack is empty
        public void PopToLevel(T item)
        {
            // Pops until item is on top; an item already on top is popped itself, and if item is
            // absent the stack is emptied.
            T currentItem = null;

            do
            {
                if (currentItem != item)
                    currentItem = Pop();
                else
                    return;

            } while ((this.Count > 0) && (this.Peek() != item));
        }

        /// <summary>
        /// Sends a Reset notification so bound views reload the whole list without changing its
        /// contents.
        /// </summary>
        public void Refresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
