/*
 * Four grouping modes; None is the default, since its value is zero.
 */
using Thrift.Protocol;



namespace  Thrift.Extension
{
	public enum TypeGrouping
	{
		None,
		Namespace,
		NamespaceFlat,
		ComponentMenu
	}
}
