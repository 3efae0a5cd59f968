// Stand-in for the engine (UnityEngine): UnityException.
using System;

namespace UnityEngine
{
    [Serializable]
    public class UnityException : Exception
    {
        /// <summary>
        /// HResult is left at Exception's default in this stub, while the engine's UnityException
        /// constructors set their own code.
        /// </summary>
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
