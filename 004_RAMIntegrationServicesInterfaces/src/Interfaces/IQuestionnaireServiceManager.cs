using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    /// <summary>
    /// The questionnaire service's business side: the service class hands each operation of IRAMQuestionnaireService to it.
    /// </summary>
    public interface IQuestionnaireServiceManager : IRAMQuestionnaireService
    {
    }
}
