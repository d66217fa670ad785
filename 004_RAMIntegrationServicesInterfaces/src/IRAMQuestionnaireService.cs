/*
 * Defines the WCF contract for finding questionnaires, either by name or by a named property and
 * its value. Each search returns an array of QuestionnaireInfo. Both operations declare only the
 * InvalidArgument and UnhandledException faults.
 */
using System.ServiceModel;
using Alvovio.CSM.IntegrationServices.Support;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;

namespace RAM.IntegrationServices.Interfaces
{
    /// <summary>
    /// As in the other service contracts, the implementation class is named by string, and the
    /// namespace duplicates the ServiceContract one.
    /// </summary>
    [IntegrationBridge("QuestionnaireService" /* Name of the protocol */,
     /* Implementation class */ "RAM.IntegrationServices.Services.QuestionnaireService, RAM.IntegrationServices",
     /* Is Public? */ IsPublic = true,
     Customizer = "Alvovio.CSM.Business.Shared.CustomizeHttpBinding,Alvovio.CSM.Business.Shared",
     /* Service contract namespace */
     Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMQuestionnaireService")]
    [ServiceContract(Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMQuestionnaireService")]
    public interface IRAMQuestionnaireService
    {
        [FaultContract(typeof(InvalidArgument))]
        [FaultContract(typeof(UnhandledException))]
        [OperationContract]
        QuestionnaireInfo[] FindQuestionnairesByName(string questionnaireName);

        [FaultContract(typeof(InvalidArgument))]
        [OperationContract]
        [FaultContract(typeof(UnhandledException))]
        QuestionnaireInfo[] FindQuestionnairesByProperty(string propertyName, string value);
    }
}
