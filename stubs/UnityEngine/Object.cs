// Stand-in for Unity (not Unity itself): the base of Unity's objects, with Destroy and Unity's null rule.
namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		/// <summary>
		/// Takes effect at the end of the current or next frame, when OnDestroy runs. Safe from any thread.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				Player.Enqueue(obj);
		}

		/// <summary>
		/// The stand-in has no scenes to load, so there is nothing to keep.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		/// <summary>
		/// As in Unity, a destroyed object equals null.
		/// </summary>
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null) || x.destroyed;
			bool yNull = ReferenceEquals(y, null) || y.destroyed;
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
