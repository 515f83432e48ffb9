/*
 * Keeps a PropertyChanged handler on each item that enters the collection and drops it from items
 * that leave. Any property change on an item is raised as a Reset of the whole collection.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Dorlarel.UI.General
{
	/// <summary>
	/// An ObservableCollection that also raises CollectionChanged (Reset) when a property of one of
	/// its items changes.
	/// </summary>
	public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			Watch(e.OldItems, false);
			Watch(e.NewItems, true);
			base.OnCollectionChanged(e);
		}

		protected override void ClearItems()
		{
			// A Reset from clearing carries no OldItems, so the handlers are detached here, while
			// the items are still present.
			Watch(this, false);
			base.ClearItems();
		}

		private void Watch(IList items, bool watch)
		{
			if (items == null)
			{
				return;
			}

			foreach (T item in items)
			{
				// Removing the handler before adding it leaves at most one subscription per item,
				// so a re-added item raises one Reset per change.
				item.PropertyChanged -= ItemPropertyChanged;
				if (watch)
				{
					item.PropertyChanged += ItemPropertyChanged;
				}
			}
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
