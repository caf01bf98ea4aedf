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
	}
}
