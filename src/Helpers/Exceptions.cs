/*
 * Two serializable exception types that derive from SystemException. Each offers the usual message
 * and inner-exception constructors, plus a protected serialization constructor. The only
 * difference between them is their type, so callers can catch each case separately.
 */
using System;
using System.Runtime.Serialization;

namespace RestExcelAddIn.Helpers
{

    [Serializable]
    public class VstoObjectException : SystemException
    {
        public VstoObjectException() { }
        public VstoObjectException(string message) : base(message) { }
        public VstoObjectException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// The runtime calls this constructor to rebuild the exception from SerializationInfo when
        /// it is deserialized.
        /// </summary>
        protected VstoObjectException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }

    [Serializable]
    public class RestTagException : SystemException
    {
        public RestTagException() { }
        public RestTagException(string message) : base(message) { }
        public RestTagException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Used for deserialization in the same way as the VstoObjectException constructor above.
        /// </summary>
        protected RestTagException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
