/*
 * Wraps Stack<T> so that Push, Pop and Clear raise CollectionChanged. These methods hide rather
 * than override the base ones, so calls made through a Stack<T> reference change the stack without
 * any event. PropertyChanged is exposed only through the INotifyPropertyChanged interface and
 * raised only via OnPropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LcModel
{
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Public Constructors

        public ObservableStack()
            : base()
        {
        }

        public ObservableStack(IEnumerable<T> collection)
            : base()
        {
            // Pushes in enumeration order, so the source's last item ends up on top. No event is
            // raised while constructing.
            foreach (T item in collection) { base.Push(item); }
        }

        public ObservableStack(List<T> list)
            : base()
        {
            foreach (T item in list) { base.Push(item); }
        }

        #endregion Public Constructors

        #region Public Methods

        public virtual new void Clear()
        {
            base.Clear();
            // Reset carries no items, matching a clear of the whole stack.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual new T Pop()
        {
            // An empty stack throws from base.Pop before any event is raised.
            T removedItem = base.Pop();
            // The Remove event gives the item but no index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));

            return removedItem;
        }

        public virtual new void Push(T item)
        {
            base.Push(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        #endregion Public Methods

        #region Public Events

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion Public Events

        #region Protected Methods

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e);
        }

        #endregion Protected Methods

        #region Protected Events

        protected virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion Protected Events

        #region Private Methods

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion Private Methods
        #region Event Implementations
        /// <summary>
        /// This explicit implementation forwards interface subscriptions to the protected event, so
        /// outside code can subscribe only through INotifyPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
        #endregion Event Implementations
    }
}
