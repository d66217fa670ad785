/*
 * WCF contract that does not derive from the base service. It manages multimedia files per
 * questionnaire Guid: it reports supported formats, deletes one file or a whole folder, and copies
 * a folder to another questionnaire Guid.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IMultimediaFileManager
    {
        [OperationContract()]
        string GetSupportedImageFileFormats();

        [OperationContract()]
        string GetSupportedVideoFileFormats();

        /// <summary>
        /// The size limits have no OperationContract, so they are not exposed to WCF clients.
        /// </summary>
        Single MaxImageFileSizeInMB { get; }
        Single MaxVideoFileSizeInMB { get; }

        [OperationContract()]
        void DeleteFile(string fileName, Guid forQuestionnaire);

        [OperationContract()]
        void DeleteMultimediaFolder(Guid forQuestionnaire);

        [OperationContract()]
        void CopyMultimediaFolder(Guid originalQuestionnaireID, Guid newQuestionnaireGuid);
    }
}
