using System.Collections.Generic;

namespace Thrift.Collections
{
    /// <summary>
    /// The type of a generated set field; the generated files import this namespace for it.
    /// </summary>
    public class THashSet<T> : HashSet<T>
    {
    }
}
