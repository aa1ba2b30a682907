// Stand-in for the A* Pathfinding Project: the pool of lists that node queries hand out.
using System;
using System.Collections.Generic;

namespace Pathfinding.Util
{
	/// <summary>Lists handed out by the graph and given back here when done with; a list may also just be kept.</summary>
	public static class ListPool<T>
	{
		static readonly Stack<List<T>> free = new Stack<List<T>>();
		static readonly HashSet<List<T>> pooled = new HashSet<List<T>>();

		/// <summary>An empty list, from the pool when it has one.</summary>
		internal static List<T> Claim()
		{
			if(free.Count == 0)
				return new List<T>();
			List<T> list = free.Pop();
			pooled.Remove(list);
			return list;
		}

		/// <summary>Empties the list and keeps it for the next claim; it must not be used after this.</summary>
		public static void Release(List<T> list)
		{
			if(list == null)
				throw new ArgumentNullException("list");
			if(!pooled.Add(list))
				throw new InvalidOperationException("The list was given back to the pool twice.");
			list.Clear();
			free.Push(list);
		}
	}
}
