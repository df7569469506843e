using UnityEngine;

namespace Thrift.Extension
{
	/// <summary>
	/// Marks a field that the inspector shows and does not let a user change.
	/// </summary>
	public class ReadOnlyAttribute : PropertyAttribute
	{
	}
}
