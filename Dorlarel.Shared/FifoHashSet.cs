/*
 * Bounded list that keeps the newest MaxItems items, dropping the oldest from the front, and by
 * default refuses items it already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dorlarel.Shared
{
	public class FifoHashSet<T> : System.Collections.Generic.List<T>
	{
		public int MaxItems { get; set; }
		public bool AllowDuplicates { get; set; }

		public FifoHashSet(int maxItems, bool allowDuplicates = false)
		{
			this.MaxItems = maxItems; this.AllowDuplicates = allowDuplicates;
		}


		// Returns true if added, false. if not added
		public bool Enqueue(T item)
		{
			// Duplicates are found with Contains, which uses Equals. With MaxItems 3, [a, b, c]
			// plus d becomes [b, c, d]. Inherited List methods such as Add bypass both rules.
			if (!this.Contains(item) || AllowDuplicates)
			{
				this.Add(item);
				if (this.Count > this.MaxItems) this.RemoveAt(0);
				return true;
			}

			return false;
		}
	}
}
