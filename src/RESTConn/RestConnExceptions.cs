/*
 * Exception types that RestConn raises. ProcessWebException picks them from the HTTP status and
 * the error class named in the server's XML body. Failed connections become EConnectFailure; 401
 * and 403 become EUnauthorized and EForbidden, or their subclasses for specific classes. Other
 * server classes map to types of the same name. EUnauthorized and EForbidden keep the server class
 * name in ExceptionClass, so a catch for a subclass must come before the catch for its base type.
 */
using System;

namespace RestExcelAddIn.RESTConn
{
    // special exceptions
    [Serializable()]
    public class ESessionIdExpired : Exception
    {
        private RESTAuth auth;
        /// <summary>
        /// Uses the localized authentication-failed text as its message.
        /// </summary>
        public ESessionIdExpired()
            : base(Strings.EAuthenticationFailed)
        { }

        /// <summary>
        /// Keeps the auth object whose session was reported as expired.
        /// </summary>
        public ESessionIdExpired(string message, RESTAuth auth)
            : base(message)
        {
            this.auth = auth;
        }
    }

    [Serializable()]
    public class EUnauthorized : Exception
    {
        public EUnauthorized(String message)
            : base(message)
        { }

        /// <summary>
        /// ExceptionClass holds the server error class name. It stays null for the generic 401
        /// thrown when no known class is returned.
        /// </summary>
        public EUnauthorized(String message, string exClass)
            : base(message)
        {
            this.ExceptionClass = exClass;
        }

        public string ExceptionClass { get; }
    }

    [Serializable()]
    public class ERestApiVersion : Exception
    {
        /// <summary>
        /// RestVer carries the API version string passed in by the thrower.
        /// </summary>
        public ERestApiVersion(String message, string restVer)
            : base(message)
        {
            this.RestVer = restVer;
        }
        public string RestVer { get; }
    }

    [Serializable()]
    public class EConnectFailure : Exception
    {
        /// <summary>
        /// Also the outcome of WebExceptions with status ConnectFailure, including those raised by
        /// UpdateConf and ValidateContentType.
        /// </summary>
        public EConnectFailure(String message)
            : base(message)
        {
        }
    }

    [Serializable()]
    public class EForbidden : Exception
    {
        public EForbidden(String message)
            : base(message)
        { }

        /// <summary>
        /// As with EUnauthorized, ExceptionClass is null for the generic 403.
        /// </summary>
        public EForbidden(String message, string exClass)
            : base(message)
        {
            this.ExceptionClass = exClass;
        }

        public string ExceptionClass { get; }
    }

    [Serializable()]
    public class ERestPwdChangeRequired : EForbidden
    {
        /// <summary>
        /// Thrown for 403 when the server class is ERestPwdChangeRequired. ExceptionClass is fixed
        /// to that name.
        /// </summary>
        public ERestPwdChangeRequired(String message) :
            base(message, "ERestPwdChangeRequired")
        {
        }
    }

    [Serializable()]
    public class EAccountBlockedException : EUnauthorized
    {
        /// <summary>
        /// Thrown for 401 when the server class is EAccountBlockedException.
        /// </summary>
        public EAccountBlockedException(String message) : 
            base(message, "EAccountBlockedException")
        {
        }
    }

    [Serializable()]
    public class EWrongPasswordException :EUnauthorized
    {
        /// <summary>
        /// Thrown for 401 when the server class is EWrongPasswordException.
        /// </summary>
        public EWrongPasswordException(String message)
            : base(message, "EWrongPasswordException")
        {
        }
    }

    /// <summary>
    /// ValidateContentType throws this for a wrong media type or charset. Because ProcessException
    /// handles it, a doException handler receives it instead of it being thrown.
    /// </summary>
    [Serializable()]
    public class ERestException : Exception
    {
        public ERestException()
            : base() { }

        public ERestException(string message)
            : base(message) { }

        public ERestException(string message, System.Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// This and the types below are built only when the server sends both a matching class and a
    /// message. They reach callers through ProcessException, which passes them to doException when
    /// one is set.
    /// </summary>
    [Serializable()]
    public class EConvertError : Exception
    {
        public EConvertError()
            : base() { }

        public EConvertError(string message)
            : base(message) { }

        public EConvertError(string message, System.Exception inner)
            : base(message, inner) { }
    }

    [Serializable()]
    public class EDatabaseError : Exception
    {
        public EDatabaseError()
            : base() { }

        public EDatabaseError(string message)
            : base(message) { }

        public EDatabaseError(string message, System.Exception inner)
            : base(message, inner) { }
    }

    [Serializable()]
    public class EOleException : Exception
    {
        public EOleException()
            : base() { }

        public EOleException(string message)
            : base(message) { }

        public EOleException(string message, System.Exception inner)
            : base(message, inner) { }
    }

    [Serializable()]
    public class EListError : Exception
    {
        public EListError()
            : base() { }

        public EListError(string message)
            : base(message) { }

        public EListError(string message, System.Exception inner)
            : base(message, inner) { }
    }

    [Serializable()]
    public class TFTGError : Exception
    {
        public TFTGError()
            : base() { }

        public TFTGError(string message)
            : base(message) { }

        public TFTGError(string message, System.Exception inner)
            : base(message, inner) { }
    }

    [Serializable()]
    public class EFTGUserError : Exception
    {
        public EFTGUserError()
            : base() { }

        public EFTGUserError(string message)
            : base(message) { }

        public EFTGUserError(string message, System.Exception inner)
            : base(message, inner) { }
    }
}
