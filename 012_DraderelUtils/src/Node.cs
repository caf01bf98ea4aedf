using System;
using System.Collections.Generic;

namespace Draderel.Utils
{
	/// <summary>A tree node holding a value and its child nodes.</summary>
	public class Node<T>
	{
		public Node(T value)
		{
			Value = value;
		}

		public T Value { get; }

		public List<Node<T>> Children { get; } = new List<Node<T>>();

		/// <summary>Calls the visitor on this value, then on the children's, depth first.</summary>
		public void Visit(Action<T> visitor)
		{
			visitor(Value);
			Children.ForEach(child => child.Visit(visitor));
		}
	}
}
