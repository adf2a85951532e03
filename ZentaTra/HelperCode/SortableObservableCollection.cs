/*
 * An ObservableCollection that can sort its items in place with a single Reset notification, and
 * that delivers change notifications to each handler on the thread that owns it. Handlers live in
 * a private delegate field updated by a compare-and-swap loop, and OnCollectionChanged reads that
 * field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using System.Threading;
using System.Collections.Specialized;

namespace ZentaTra.HelperCode
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Holds every subscribed handler; only the add and remove accessors replace it, and
        /// OnCollectionChanged only reads it.
        /// </summary>
        private NotifyCollectionChangedEventHandler eventHandler;

        public void Sort()
        {
            this.Sort(0, this.Count, null);
        }

        public void Sort(IComparer<T> comparer)
        {
            this.Sort(0, this.Count, comparer);
        }

        /// <summary>
        /// Sorts the backing List&lt;T&gt; directly, so no per-item Move events are raised; a null
        /// comparer gives List&lt;T&gt;.Sort's default ordering.
        /// </summary>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            (this.Items as List<T>).Sort(index, count, comparer);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler original = this.eventHandler;
                NotifyCollectionChangedEventHandler newHandler, comparand;
                do
                {
                    comparand = original;
                    newHandler = (NotifyCollectionChangedEventHandler)Delegate.Combine(comparand, value);
                    // CompareExchange stores newHandler only if the field still equals comparand;
                    // otherwise another thread changed it, and the loop retries with the value
                    // just returned.
                    original = Interlocked.CompareExchange(ref this.eventHandler, newHandler, comparand);
                } while (original != comparand);
            }
            remove
            {
                NotifyCollectionChangedEventHandler original = this.eventHandler;
                NotifyCollectionChangedEventHandler newHandler, comparand;
                do
                {
                    comparand = original;
                    newHandler = (NotifyCollectionChangedEventHandler)Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref this.eventHandler, newHandler, comparand);
                } while (original != comparand);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                // Reading the field once into a local means a concurrent add or remove cannot
                // change the handler list between the null check and the invocation.
                NotifyCollectionChangedEventHandler eventHandler = this.eventHandler;
                if (eventHandler == null)
                    return;
                    
                Delegate[] delegates = eventHandler.GetInvocationList();
                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                    // A handler whose target is a DispatcherObject on another thread is invoked
                    // synchronously through that object's dispatcher at DataBind priority; all
                    // other handlers, including static ones with a null target, run on the calling
                    // thread.
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, (Delegate)handler, this, e);
                    else handler(this, e);
                }
            }
        }

    }
}
