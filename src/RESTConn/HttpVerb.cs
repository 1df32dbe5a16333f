/*
 * Lists four HTTP methods as enum values numbered from zero.
 */
namespace RestExcelAddIn.RESTConn
{
	public enum HttpVerb
	{
		GET,
		POST,
		PUT,
		DELETE
	}
}
