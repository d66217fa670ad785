/*
 * Extends the base service contract with string key–value operations (add, read, remove, update,
 * key check) and a license status query. Add and update take an object value, while GetString
 * returns a string.
 */
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Security;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IConfigurationService : RAMServices.Definitions.IBaseService
    {
        [OperationContract()]
        ReturnType AddString(string key, object value);

        [OperationContract()]
        string GetString(string Key);

        [OperationContract()]
        ReturnType RemoveString(string Key);

        [OperationContract()]
        ReturnType UpdateString(string Key, object Value);

        [OperationContract()]
        bool ContainsKey(string Key);

        [OperationContract()]
        AMLicenseInfo GetLicenseInfo();
    }
}
