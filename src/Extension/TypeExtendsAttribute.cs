using System;
using UnityEngine;

namespace Thrift.Extension
{
	/// <summary>
	/// Marks a SerialType field whose type must derive from baseType.
	/// </summary>
	public class TypeExtendsAttribute : PropertyAttribute
	{
		public readonly Type baseType;

		public TypeExtendsAttribute(Type baseType)
		{
			this.baseType = baseType;
		}
	}
}
