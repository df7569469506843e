using System;
using System.Collections.Generic;
using UnityEngine;

namespace Thrift.Proxy
{
    /// <summary>
    /// The function names that the server answered, kept where the inspector shows them.
    /// </summary>
    [Serializable]
    public class ClientProxyFuncList
    {
        [SerializeField]
        private List<string> funcs = new List<string>();

        [SerializeField]
        private bool initialized;

        /// <summary>
        /// True once a name has been added since the last Reset.
        /// </summary>
        public bool Initialized
        {
            get { return initialized; }
        }

        public void Reset()
        {
            funcs.Clear();
            initialized = false;
        }

        public void AddFunc(string func)
        {
            funcs.Add(func);
            initialized = true;
        }

        public bool Contains(string func)
        {
            return funcs.Contains(func);
        }
    }
}
