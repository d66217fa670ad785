/*
 * An ArgumentException for bad SAM account names. The two-argument constructor sets Message and
 * ParamName through the base class.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Exceptions
{
    public class InvalidSAMAccountException : System.ArgumentException
    {
        public InvalidSAMAccountException () { }
        public InvalidSAMAccountException(String message, String parameter)
            : base(message, parameter) { }
    }
}
