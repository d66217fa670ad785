/*
 * Declares the serializable file evidence record and its result wrapper. The record ties a stored
 * file Guid and original name to user, questionnaire, question and invitation Guids and to file
 * info. The wrapper pairs that record with a ReturnType. Both are the payloads of the file
 * repository contract.
 */
using System;
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Security;
using Microsoft.VisualBasic;

namespace RAMServices.Definitions 
{
    [Serializable]
    public struct FileEvidenceType
    {
        public System.Guid FileGUID;
        public string OriginalFileName;
        public Guid UserGUID; 
        public Guid QuestionnaireGUID; 
        public Guid QuestionGUID; 
        public Guid InvitationGUID; 
        public FileInfoType FileInfo;
    }

    [Serializable]
    public struct FileEvidenceReturnType
    {
        public ReturnType ReturnType;
        public FileEvidenceType FileEvidence;
    }
}
