/*
 * Declares an abstract handler contract whose three operations subclasses must implement, two
 * value structs that carry exception details and name/value strings, and an exception type that
 * carries only a message.
 */
using System;

namespace RUISDK_5_5_1
{
    public abstract class RUIReachOutHandler
    {
        public abstract void Handle(string width, string height, int position, string message);
        public abstract void Close();
        public abstract int GetReadyForNext();

        /// <summary>
        /// The finalizer body is empty, so nothing is released when an instance is collected.
        /// </summary>
        ~RUIReachOutHandler()
        {
        }
    }

    public struct RUIExceptionEvent
    {
        public string className;
        public string methodName;
        public string exceptionMessage;
        public string stackTrace;

        public RUIExceptionEvent(string className, string methodName, string exceptionMessage, string stackTrace)
        {
            this.className = className;
            this.methodName = methodName;
            this.exceptionMessage = exceptionMessage;
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Copies the four string references; strings are immutable, so the copy cannot be changed
        /// through the original.
        /// </summary>
        public RUIExceptionEvent(RUIExceptionEvent o)
        {
            className = o.className;
            methodName = o.methodName;
            exceptionMessage = o.exceptionMessage;
            stackTrace = o.stackTrace;
        }
    }

    public struct RUINameValuePair
    {
        public string name;
        public string value;

        public RUINameValuePair(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Field-by-field copy, like the exception event's copy constructor.
        /// </summary>
        public RUINameValuePair(RUINameValuePair o)
        {
            name = o.name;
            value = o.value;
        }
    }

    [Serializable]
    public class RUISDKCreationException : Exception
    {
        /// <summary>
        /// This is the only constructor, so callers cannot attach an inner exception.
        /// </summary>
        public RUISDKCreationException(string message)
            : base(message)
        { }
    }
}
