/*
 * Defines the command selectors and the integer status codes that command processors return, where
 * 0 means success.
 */
namespace RAM.CertificateUitility
{
    public enum Commands
    {
        INSTALL = 0,
        UNINSTALL = 1,
        CHECK_PRE_REQ = 2
    }

    public enum ErrorCodes
    {
       SUCCESS = 0, 
       INTERNAL_ERROR = 1,
       SSL_PORT_ALREADY_BOUND = 2,
       INVALID_ARGUMENTS = 3
    }
}
