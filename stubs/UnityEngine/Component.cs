// Stand-in for Unity (not Unity itself): components, behaviours and the transform tree.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	/// <summary>
	/// The player calls a behaviour's own Update once a frame and OnDestroy when it is destroyed,
	/// public or not, as Unity does.
	/// </summary>
	public class MonoBehaviour : Component
	{
	}

	public sealed class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }

		public void SetParent(Transform newParent)
		{
			if (parent != null)
				parent.children.Remove(this);
			parent = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}
	}
}
