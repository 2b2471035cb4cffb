/*
 * Exception subclass that only passes its message through to the base Exception.
 */
using System;

namespace HTTP {
#region Http
    public class HTTPException : Exception {
        public HTTPException(string message) : base(message) { }
    }
#endregion
}
