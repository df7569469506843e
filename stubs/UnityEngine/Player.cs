// Stand-in for Unity (not Unity itself): the player loop, which Unity runs and its API does not
// expose. A program or test calls RunFrame on its main thread, over and over, and Quit at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		private static readonly List<Component> live = new List<Component>();
		private static readonly List<Object> toDestroy = new List<Object>();
		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static void Add(Component component)
		{
			lock (live)
				live.Add(component);
		}

		/// <summary>
		/// Destroy may come from any thread, a finalizer's too.
		/// </summary>
		internal static void Enqueue(Object obj)
		{
			lock (live)
				toDestroy.Add(obj);
		}

		/// <summary>
		/// Runs one frame: Update of every behaviour that lived when the frame began, then the
		/// destroys asked for until then.
		/// </summary>
		public static void RunFrame()
		{
			Component[] components;
			lock (live)
				components = live.ToArray();
			foreach (Component component in components)
			{
				if (!component.destroyed)
					SendMessage(component, "Update");
			}
			Object[] due;
			lock (live)
			{
				due = toDestroy.ToArray();
				toDestroy.Clear();
			}
			foreach (Object obj in due)
				DestroyNow(obj);
		}

		/// <summary>
		/// Destroys every object, as Unity does when the application quits.
		/// </summary>
		public static void Quit()
		{
			GameObject[] objects;
			lock (live)
			{
				objects = live.Select(component => component.gameObject).Distinct().ToArray();
				toDestroy.Clear();
			}
			foreach (GameObject obj in objects)
				DestroyNow(obj);
		}

		private static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject gameObject = obj as GameObject;
			if (gameObject != null)
			{
				foreach (Transform child in gameObject.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component component in gameObject.components.ToArray())
					DestroyNow(component);
				gameObject.destroyed = true;
				return;
			}
			Component destroyed = (Component)obj;
			SendMessage(destroyed, "OnDestroy");
			destroyed.destroyed = true;
			destroyed.gameObject.components.Remove(destroyed);
			lock (live)
				live.Remove(destroyed);
		}

		/// <summary>
		/// Calls the behaviour's own method of that name, if it has one; an exception out of it is
		/// logged, as Unity does, and the frame goes on.
		/// </summary>
		private static void SendMessage(Component component, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(component.GetType(), name);
			MethodInfo method;
			if (!messages.TryGetValue(key, out method))
			{
				for (Type type = key.Key; method == null && type != typeof(Component); type = type.BaseType)
					method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[key] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}
}
