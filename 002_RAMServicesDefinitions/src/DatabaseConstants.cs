/*
 * Names the configuration table and the columns used for each setting's GUID, name, value, data
 * type and last modification.
 */
namespace RAMServices.Definitions
{
    public class DatabaseConstants
    {
        /// <summary>
        /// Typed object rather than string, so string use needs a cast or ToString.
        /// </summary>
        public static object CONFIG_TABLE = "RAM.Configuration";
        public static object CONFIG_TABLE_GUID_FIELD = "ConfigGUID";
        public static object CONFIG_TABLE_NAME_FIELD = "Name";
        public static object CONFIG_TABLE_VALUE_FIELD = "Value";
        public static object CONFIG_TABLE_MODIFIED_DATE_FIELD = "ModifiedDate";
        public static object CONFIG_TABLE_MODIFIED_BY_FIELD = "ModifiedBy";
        public static object CONFIG_TABLE_DATATYPE_FIELD = "DataType";
    }
}
