/*
 * Raises collection change notifications on the UI thread of a WPF handler when the change happens
 * on another thread. OnCollectionChanged looks for a handler whose target is a DispatcherObject.
 * If the caller is not on that object's dispatcher thread, it re-runs itself there synchronously;
 * otherwise it calls every handler directly in invocation-list order.
 */
namespace StressTesterCommon
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows.Threading;

    #endregion

    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        #region Event Handlers

        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Methods

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler CollectionChanged = this.CollectionChanged;

            if (CollectionChanged != null)
            {
                Dispatcher dispatcher = CollectionChanged.GetInvocationList().Cast<NotifyCollectionChangedEventHandler>().Select(nh => new { nh, dpo = nh.Target as DispatcherObject }).Where(x => x.dpo != null).Select(aa => aa.dpo.Dispatcher).FirstOrDefault();

                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    // Invoke blocks the calling thread until the handlers finish; on the
                    // dispatcher thread CheckAccess is true, so the re-entered call takes the else
                    // branch.
                    dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
                }
                else
                {
                    var delegates = CollectionChanged.GetInvocationList();

                    foreach (NotifyCollectionChangedEventHandler nh in delegates)
                    {
                        nh(this, e);
                    }
                }
            }
        }

        #endregion
    }
}
