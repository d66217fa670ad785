/*
 * Loads the full list of Languages objects. GetLanguagesList asks the data portal for a fetch,
 * which runs DataPortal_Fetch with no criteria and calls the RAM.GetLanguages stored procedure.
 * Each returned row becomes a Languages child, in query order.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ListOfLanguages : BusinessListBase<ListOfLanguages, Languages>
    {
        #region Factory

        public static ListOfLanguages GetLanguagesList()
        {
            return Csla.DataPortal.Fetch<ListOfLanguages>();
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Loads a SafeDataReader with the contents of a SqlCommand.
        /// </summary>
        /// <param name="cmd"></param>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is disposed before the command and connection that produced it, because
            // this using block runs inside the ones opened in DataPortal_Fetch.
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Created children for each row.
        /// </summary>
        /// <param name="dr"></param>
        private void Fetch(SafeDataReader dr)
        {
            // A procedure that returns no rows leaves the list empty.
            while (dr.Read())
            {
                Add(Languages.GetLanguages(dr));
            }
        }

        #endregion
        #region Data Access

        /// <summary>
        /// Loads a collection of Languages objects.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetLanguages", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    LoadCollection(cmd);
                }
            }
        }

        #endregion
    }
}
