/*
 * Fault detail carrying an exception's message and stack trace. Every operation in the four
 * service contracts declares it.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class UnhandledException
    {
        [DataMember]
        public String ExceptionMessage { get; set; }

        [DataMember]
        public String StackTrace { get; set; }
    }
}
