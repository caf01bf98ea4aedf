/*
 * Pairs a value with its position; Split groups list elements by it.
 */
using System;

namespace Draderel.Utils
{
	public struct IndexedValue <I, V>
	{
		public I Index;
		public V Value;

		public IndexedValue(I index, V value)
		{
			this.Index = index;
			this.Value = value;
		}
	}
}
