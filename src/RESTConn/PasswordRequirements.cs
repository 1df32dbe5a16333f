/*
 * Enumerates six password-requirement codes, with NO_REQ as the zero default.
 */
namespace RestExcelAddIn.RESTConn
{
    public enum PasswordRequirements
    {
        NO_REQ,
        WD_LEN,
        WD_CASE,
        WD_LOGIN,
        WD_SPECSYM,
        WD_LAST
    }
}
