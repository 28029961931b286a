/*
 * Process-wide named event hub: handlers are kept per name in subscription order, Send calls each
 * with the value, and names without subscribers are ignored. A handler added twice runs twice, and
 * Unsubscribe removes one copy per call.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Simple events node
	/// </summary>
	public static class EventsNode
	{
		private static Dictionary<string, List<Action<object>>> Box = new Dictionary<string, List<Action<object>>>();

		public static void Subscribe(string name, Action<object> action)
		{
			if (!Box.TryGetValue(name, out List<Action<object>> list))
			{
				list = new List<Action<object>>();
				Box[name] = list;
			}
			list.Add(action);
		}

		public static void Unsubscribe(string name, Action<object> action)
		{
			if(Box.TryGetValue(name, out List<Action<object>> list))
				list.Remove(action);
		}

		public static void Send(string name, object value)
		{
			if (Box.TryGetValue(name, out List<Action<object>> list))
			{
				foreach (var item in list)
					item?.Invoke(value);
			}
		}
	}
}
