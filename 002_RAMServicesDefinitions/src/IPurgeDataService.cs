/*
 * Extends the base service contract with three purge operations, for logs, temporary files and
 * evidence. Each takes a start and an end date and returns a ReturnType.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IPurgeDataService : RAMServices.Definitions.IBaseService
    {
        [OperationContract()]
        ReturnType PurgeLogs(System.DateTime startDate, System.DateTime endDate);

        [OperationContract()]
        ReturnType PurgeTempFiles(System.DateTime startDate, System.DateTime endDate);

        [OperationContract()]
        ReturnType PurgeEvidence(System.DateTime startDate, System.DateTime endDate);
    }
}
