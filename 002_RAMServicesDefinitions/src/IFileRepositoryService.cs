/*
 * Extends the base service contract with file evidence operations: storing a record together with
 * its bytes in one call, reading the record, path or bytes by file Guid, filtering by a sample
 * record, and removing both record and bytes. Results pair a ReturnType with the FileEvidenceType
 * they concern.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IFileRepositoryService : RAMServices.Definitions.IBaseService
    {
        [OperationContract()]
        FileEvidenceReturnType AddFileEvidenceAndBinary(FileEvidenceType FileEvidence, byte[] Buffer);

        [OperationContract()]
        FileEvidenceReturnType GetFileEvidenceByGUID(Guid FileGUID);

        [OperationContract()]
        string GetFilePathByGUID(Guid FileGUID);

        [OperationContract()]
        FileEvidenceReturnType[] ListByFilter(FileEvidenceType Criteria);

        [OperationContract()]
        FileEvidenceReturnType RemoveFileEvidenceAndBinary(Guid FileGUID);

        [OperationContract()]
        byte[] GetFileBinaryByGUID(Guid FileGUID);

        /// <summary>
        /// None of these three properties has an OperationContract, so WCF clients can neither read
        /// nor set them; only the implementing object exposes them.
        /// </summary>
        List<string> AllowedFileTypes
        {
            get;
        }

        long MaxFileSizeKB
        {
            get;
            set;
        }

        string RepositoryPath
        {
            get;
            set;
        }
    }

}
