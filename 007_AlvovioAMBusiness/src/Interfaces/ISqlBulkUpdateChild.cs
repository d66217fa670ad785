using System.Data;

namespace Alvovio.AM.Business.Interfaces
{
    /// <remarks>ISqlBulkUpdateChild</remarks>
    public interface ISqlBulkUpdateChild 
    {
        /// <summary>
        /// Gets the child row.
        /// </summary>
        /// <param name="table">Data table object</param>
        /// <returns>A data row</returns>
        /// <remarks>ISqlBulkUpdateChild</remarks>
        DataRow GetChildRow(DataTable table);
    }
}
