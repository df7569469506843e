using System;
using System.Collections.Generic;

using UnityEngine;

using Thrift.Configuration;
using Thrift.Unity;

namespace Thrift.Extension
{
	/// <summary>
	/// Runs what the servers register once a frame on the main thread: Highest priority first, and
	/// in order of registration within a priority. Its behaviour is created on first use.
	/// </summary>
	public class UnityServerScheduler : MonoBehaviour
	{
		private static UnityServerScheduler instance = null;

		private readonly List<Action>[] actions = new List<Action>[(int)ServerPriority.Highest + 1];

		public static void Register(ServerPriority priority, Action action)
		{
			if (instance == null)
			{
				GameObject obj = new GameObject("Thrift Server Scheduler");
				if (UnityThriftBase.GroupTransform != null)
					obj.transform.SetParent(UnityThriftBase.GroupTransform);
				else
					DontDestroyOnLoad(obj);
				instance = obj.AddComponent<UnityServerScheduler>();
			}
			if (instance.actions[(int)priority] == null)
				instance.actions[(int)priority] = new List<Action>();
			instance.actions[(int)priority].Add(action);
		}

		/// <summary>
		/// Once the behaviour is destroyed, as at quit, nothing is registered any more.
		/// </summary>
		public static void Unregister(ServerPriority priority, Action action)
		{
			if (instance != null && instance.actions[(int)priority] != null)
				instance.actions[(int)priority].Remove(action);
		}

		void Update()
		{
			for (int priority = actions.Length - 1; priority >= 0; priority--)
			{
				List<Action> registered = actions[priority];
				if (registered == null)
					continue;
				// A copy, since an action may register or unregister; one unregistered meanwhile
				// does not run.
				foreach (Action action in registered.ToArray())
				{
					if (!registered.Contains(action))
						continue;
					try
					{
						action();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
