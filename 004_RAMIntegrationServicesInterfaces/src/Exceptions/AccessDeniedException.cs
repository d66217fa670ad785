/*
 * Exception with only a parameterless constructor, so it always carries the default message.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Exceptions
{
    public class AccessDeniedException : System.Exception
    {
        public AccessDeniedException () { }

    }
}
