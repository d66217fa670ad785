/*
 * Read-only child object that copies a language's name and code from one data reader row.
 * GetLanguages passes an already positioned SafeDataReader through the data portal to
 * DataPortal_Fetch. That method reads the current row without advancing the reader, so the caller
 * must call Read first.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Languages Entity
    /// </summary>
    [Serializable]
    public class Languages : BusinessBase<Languages>
    {
        #region Properties
        /// <summary>
        /// .
        /// </summary>
        public string LanguageName
        {
            // Plain auto-properties, not CSLA-registered, so they are set directly and take no
            // part in rules or dirty tracking.
            get;
            private set;
        }

        /// <summary>
        /// .
        /// </summary>
        public string LanguageCode
        {
            get;
            private set;
        }

        #endregion
            #region Factory Methods

        /// <summary>
        /// Factory Method to retrieve Languages
        /// </summary>
        /// <returns></returns>
        public static Languages GetLanguages(SafeDataReader dr)
        {
            return DataPortal.Fetch<Languages>(dr);
        }


        private Languages()
        {
             // Marks the object as a child, so it is saved through a parent rather than on its
             // own.
             MarkAsChild();
        }
    	
    	#endregion

        #region Server-Side Data Access

        protected void DataPortal_Fetch(SafeDataReader dr)
        {
            Fetch(dr);
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row of the command's result is read.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LanguageName = !dr.IsDBNull("LanguageName") ? dr.GetString("LanguageName") : null;
            LanguageCode = !dr.IsDBNull("LanguageCode") ? dr.GetString("LanguageCode") : null;
            var args = new DataPortalHookArgs(dr);
        }
		
        #endregion
    }
}
