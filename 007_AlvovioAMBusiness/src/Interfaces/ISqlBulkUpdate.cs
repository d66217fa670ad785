using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.AM.Business.Interfaces
{
    /// <summary>
    /// Sql Bulk Update interface class (need to implement for an object to be updated using it).
    /// </summary>
    /// <remarks>ISqlBulkUpdate</remarks>
    public interface ISqlBulkUpdate
    {
        /// <summary>
        /// Gets the name of the destination table.
        /// </summary>
        /// <returns>String representing table name</returns>
        /// <remarks>ISqlBulkUpdate</remarks>
        string GetDestinationTableName();

        /// <summary> 
        /// Gets the data table schema.
        /// </summary>
        /// <returns>Schema for the table</returns>
        /// <remarks>ISqlBulkUpdate</remarks>
        DataTable GetDataTableSchema();

        /// <summary>
        /// Gets the Data Table List
        /// </summary>
        /// <typeparam name="TChild">ISqlBulkUpdateChild type</typeparam>
        /// <param name="childList">List of child object</param>
        /// <returns>Data Table</returns>
        /// <remarks>ISqlBulkUpdate</remarks>
        System.Data.DataTable GetDataTable<TChild>(System.Collections.Generic.List<TChild> childList) where TChild : ISqlBulkUpdateChild;

        /// <summary>
        /// Gets the column mapping list.
        /// </summary>
        /// <returns>Dictionary Collection</returns>
        /// <remarks>ISqlBulkUpdate</remarks>
        Dictionary<string, string> GetColumnMappingList();
    }
}
