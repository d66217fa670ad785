/*
 * Fault detail carrying, as a string, the questionnaire identifier that could not be found, plus a
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.FaultContracts
{
    [DataContract]
    public class QuestionnaireNotFound
    {
        [DataMember]
        public String QuestionnaireIdentifier { get; set; }

        [DataMember]
        public String Message { get; set; }
    }
}
