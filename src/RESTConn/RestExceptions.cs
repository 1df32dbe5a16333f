using System;



namespace RestExcelAddIn.RESTConn
{
	public class ERestException : SystemException
	{
		public ERestException(string message) : base(message)
		{
		}
	}

	public class EOleException : SystemException
	{
		public EOleException(string message) : base(message)
		{
		}
	}


	public class EUnauthorized : ERestException
	{
		public EUnauthorized(string message) : base(message)
		{
		}
	}

	public class EForbidden : ERestException
	{

		public EForbidden(string message) : base(message)
		{
		}
	}

	public class EWrongPasswordException : EUnauthorized
	{
		public EWrongPasswordException(string message) : base(message)
		{
		}
	}

	public class EAccountBlockedException : EUnauthorized
	{
		public EAccountBlockedException(string message) : base(message)
		{
		}
	}

	public class EConnectFailure : ERestException
	{
		public EConnectFailure(string message) : base(message)
		{
		}
	}

	public class EDatabaseError : SystemException
	{
		public EDatabaseError(string message) : base(message)
		{
		}
	}

	public class EConvertError : SystemException
	{
		public EConvertError(string message) : base(message)
		{
		}
	}

	public class EListError : SystemException
	{
		public EListError(string message) : base(message)
		{
		}
	}

		public class TFTGError : SystemException
	{
		public TFTGError(string message) : base(message)
		{
		}
	}
	public class EFTGUserError : SystemException
	{
		public EFTGUserError(string message) : base(message)
		{
		}
	}

	public class ERestPwdChangeRequired : SystemException
	{
		public ERestPwdChangeRequired(string message) : base(message)
		{
		}
	}

}
