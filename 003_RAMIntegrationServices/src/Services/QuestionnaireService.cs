/*
 * Exposes questionnaire searches by forwarding each call to a manager from RAMObjectFactory and
 * returning its array unchanged. The class keeps no state.
 */
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Common;

namespace RAM.IntegrationServices.Services
{
    public class QuestionnaireService : IRAMQuestionnaireService
    {
		#region IRAMQuestionnaireService Members

		public QuestionnaireInfo[] FindQuestionnairesByName(string questionnaireName)
		{
            IQuestionnaireServiceManager questionnaireServiceManager = RAMObjectFactory.GetQuestionnaireManager();
            return questionnaireServiceManager.FindQuestionnairesByName(questionnaireName);
		}

    	/// <summary>
    	/// The name and value pass straight through, and any matching or validation is left to the
    	/// manager.
    	/// </summary>
    	public QuestionnaireInfo[] FindQuestionnairesByProperty(string propertyName, string propertyValue)
		{
            IQuestionnaireServiceManager questionnaireServiceManager = RAMObjectFactory.GetQuestionnaireManager();
            return questionnaireServiceManager.FindQuestionnairesByProperty(propertyName, propertyValue);
		}

		#endregion	
	}
}
