/*
 * Extends the base service contract with evidence reporting. Results come back as ADO.NET DataSets
 * selected by EvidenceCriteria and can be narrowed to one questionnaire Guid. Evidence property
 * values can be listed overall or per questionnaire.
 */
using System;
using System.ServiceModel;
using System.Data; 

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IReportsService : IBaseService
    {
        [OperationContract()]
        DataSet GetEvidence(EvidenceCriteria criteria);

        [OperationContract()]
        DataSet GetEvidenceByQuestionnaire(EvidenceCriteria criteria, Guid qguid);

        [OperationContract()]
        EvidencePropertyValues[] GetEvidenceProperties();

        [OperationContract()]
        EvidencePropertyValues[] GetEvidencePropertiesByQuestionnaire(Guid qguid);
    }
}
