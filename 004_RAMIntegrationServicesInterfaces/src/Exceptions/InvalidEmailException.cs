/*
 * An ArgumentException for bad email addresses, so handlers catching ArgumentException also catch
 * it.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Exceptions
{
    public class InvalidEmailException : System.ArgumentException
    {
        public InvalidEmailException () { }
        public InvalidEmailException(String message)
            : base(message) { }
    }
}
