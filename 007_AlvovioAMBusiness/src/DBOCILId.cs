/*
 * Child business object that holds one identifier read from a data reader, optionally with a count
 * of its occurrences. Each of the two internal factories builds an instance, fills it from the
 * reader's current row with its own fetch routine, marks it as an existing child and runs its
 * business rules. Id and Count are plain auto-properties, so setting them does not go through CSLA
 * change tracking.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class DBOCILId : BusinessBase<DBOCILId>
    {
        #region Properties

        public string Id { get; set; }

        public int Count { get; set; }

        #endregion Properties

        #region Factory methods  

        /// <summary>
        /// Reads only the Id column, so Count stays 0.
        /// </summary>
        internal static DBOCILId GetDuplicateOCILId(SafeDataReader dr)
        {
            DBOCILId duplicateOCILId = new DBOCILId();
            duplicateOCILId.MarkAsChild();
            duplicateOCILId.Fetch(dr);
            duplicateOCILId.MarkOld();
            duplicateOCILId.BusinessRules.CheckRules();
            return duplicateOCILId;
        }

        /// <summary>
        /// Reads the OcilId and IdCount columns. The reader must already be on a row, because
        /// neither factory calls Read.
        /// </summary>
        internal static DBOCILId GetDuplicateOCILId_DupIdCount(SafeDataReader dr)
        {
            DBOCILId duplicateOCILId = new DBOCILId();
            duplicateOCILId.MarkAsChild();
            duplicateOCILId.Fetch_DupIdCount(dr);
            duplicateOCILId.MarkOld();
            duplicateOCILId.BusinessRules.CheckRules();
            return duplicateOCILId;
        }

        public DBOCILId()
        { }
        #endregion Factory methods

        #region Data Access methods

        private void Fetch(SafeDataReader dr)
        {
            Id = dr.GetString("Id");
            var args = new DataPortalHookArgs(dr);
        }

        private void Fetch_DupIdCount(SafeDataReader dr)
        {
            Id = dr.GetString("OcilId");
            Count = dr.GetInt32("IdCount");
            var args = new DataPortalHookArgs(dr);
        }

        #endregion Data Access methods
    }
}
