using System;
using UnityEngine;

namespace Thrift.Extension
{
	/// <summary>
	/// A Type in a form the inspector can store: its assembly-qualified name.
	/// </summary>
	[Serializable]
	public class SerialType
	{
		[SerializeField]
		private string assemblyQualifiedName;

		[NonSerialized]
		private Type type;

		public Type Type
		{
			get
			{
				if (type == null && !string.IsNullOrEmpty(assemblyQualifiedName))
					type = Type.GetType(assemblyQualifiedName);
				return type;
			}
		}

		public static implicit operator SerialType(Type t)
		{
			SerialType serial = new SerialType();
			serial.type = t;
			serial.assemblyQualifiedName = t.AssemblyQualifiedName;
			return serial;
		}
	}
}
