/*
 * Builds the authentication headers for an HttpWebRequest. Each auth class overrides
 * SetAuthorization to add one header, and the request is passed in by the caller. The basic
 * variants encode "user:password" to Base64 once, in the constructor, and reuse it on every
 * request. The app variant also signs the app name plus the current Unix time in seconds with
 * HMAC-SHA1. RESTPasswordRequirement holds one parsed password rule and builds its display text.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Web.WebPages;

namespace RestExcelAddIn.RESTConn
{
	public class RESTAuth
	{

		public virtual void SetAuthorization(HttpWebRequest request)
		{
		}
	}


	public class RESTBasicAuth : RESTAuth
	{
		protected string basicEncoded;

		public RESTBasicAuth(string userName, string password)
		{
			// ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so the text is encoded as UTF-8,
			// not ASCII. For example, "ab" and "cd" become "ab:cd", which encodes to "YWI6Y2Q=".
			basicEncoded = Convert.ToBase64String(ASCIIEncoding.UTF8.GetBytes(userName + ":" + password));
		}

		public override void SetAuthorization(HttpWebRequest request)
		{
			request.Headers.Add("Authorization", "Basic " + basicEncoded);
		}
	}


	public class RESTPasswordRequirement
	{
		string _userText;
		public RESTPasswordRequirement(string requirement, string parameter, string userText)
		{
			// Enum.TryParse is case-sensitive here, so any name that does not match exactly falls
			// back to NO_REQ instead of throwing.
			if(Enum.TryParse<PasswordRequirements>(requirement, out var val))
			{
				this.requirement = val;
			}
			else
			{
				this.requirement = PasswordRequirements.NO_REQ;
			}
			this.parameter = parameter;
			this._userText = userText;
		}

		public PasswordRequirements requirement
		{
			get;
		}
		
		public string parameter
		{
			get;
		}
		
		public string userText
		{
			get
			{
				// Every '?' is replaced, but only when a non-empty parameter exists. For example,
				// "At least ? digits" with "8" gives "At least 8 digits"; with a null or empty
				// parameter the '?' stays.
				if (_userText.IndexOf('?') > -1 && !parameter.IsEmpty())
				{
					return _userText.Replace("?", parameter);
				}
				return _userText;
			}
		}
	}
	public class RESTJalvodexBasicAuth : RESTBasicAuth
	{
		public RESTJalvodexBasicAuth(string userName, string password) : base(userName, password)
		{
		}

		public override void SetAuthorization(HttpWebRequest request)
		{
			// The Base64 value is quoted here, but it is not quoted in the app variant's header.
			request.Headers.Add("Authorization", string.Format("WebUser basic=\"{0}\"", basicEncoded));
		}
	}
	public class RESTJalvodexAppAuth : RESTBasicAuth
	{
		private string appName; 
		
		
		private byte[] keyBytes; 
		
		/// <summary>
		/// Ticks at 1970-01-01, subtracted from UtcNow ticks to get Unix time.
		/// </summary>
		private static readonly long epochTicks = new DateTime(1970, 1, 1).Ticks;

		public RESTJalvodexAppAuth(string userName, string password, string appName, byte[] keyBytes) : base(userName, password)
		{
			this.appName = appName;
			this.keyBytes = keyBytes;
		}
		public RESTJalvodexAppAuth(string userName, string password, string appName, string keyStr) : base(userName, password)
		{
			this.appName = appName;
			keyBytes = ASCIIEncoding.UTF8.GetBytes(keyStr);
		}



		public override void SetAuthorization(HttpWebRequest request)
		{
			// Integer division truncates to whole seconds. For example, 25,000,000 ticks past the
			// epoch gives 2.
			long expiryTime = (DateTime.UtcNow.Ticks - epochTicks) / TimeSpan.TicksPerSecond;
			HMACSHA1 myhmacsha1 = new HMACSHA1(keyBytes);
			// The key signs the app name with the timestamp digits appended, so "app" at 42 signs
			// "app42". The header sends the same timestamp so the two can be checked against each
			// other.
			string sig = Convert.ToBase64String(myhmacsha1.ComputeHash(ASCIIEncoding.UTF8.GetBytes(appName + expiryTime.ToString())));
			myhmacsha1.Dispose();
			request.Headers.Add("Authorization", string.Format("WebUser basic={0}, timestamp=\"{1}\", context=\"{2}\", context_signature=\"{3}\"", basicEncoded, expiryTime, appName, sig));
		}


	}

	public class RESTSessionIdAuth : RESTAuth
	{
		protected string idHttpSessionId;

		public RESTSessionIdAuth(string idHttpSessionId)
		{
			this.idHttpSessionId = idHttpSessionId;
		}

		public override void SetAuthorization(HttpWebRequest request)
		{
			// The session id string is sent as the whole Cookie header value, exactly as given.
			request.Headers.Add("Cookie", idHttpSessionId);
		}
	}


}
