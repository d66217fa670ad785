/*
 * Pairs a questionnaire's string ID with its name. The questionnaire search operations return it,
 * and ExtensionData lets it round-trip.
 */
using System;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class QuestionnaireInfo : IExtensibleDataObject
    {
        [DataMember]
        public String ID { get; set; }
        [DataMember]
        public String Name { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
