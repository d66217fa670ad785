/*
 * Holds one read-only row of an OCIL hierarchy: a node's ID, Guid, Name and Type, plus the same
 * four values for its parent. Instances are built only by GetOcilHierarchy, which the list class
 * calls once per reader row, and Fetch copies the current row's columns into the private setters.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Alvovio.AM.Business;

namespace Zalravia.AM.Business
{
    [Serializable]
    public class OcilHierarchy : ReadOnlyBase<OcilHierarchy>
    {       
        #region Properties

        public String ID
        {
            get;
            private set;
        }

        public Guid Guid
        {
            get;
            private set;
        }

        public String Name
        {
            get;
            private set;
        }

        public String Type
        {
            get;
            private set;
        }

        public String ParentID
        {
            get;
            private set;
        }

        public Guid ParentGuid
        {
            get;
            private set;
        }

        public String ParentName
        {
            get;
            private set;
        }

        public String ParentType
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Reads only the reader's current row; the caller must already have called Read, and it is
        /// responsible for advancing and disposing the reader.
        /// </summary>
        internal static OcilHierarchy GetOcilHierarchy(SafeDataReader dr)
        {
            OcilHierarchy retVal = new OcilHierarchy();
            retVal.Fetch(dr);
            return retVal;
        }

        private OcilHierarchy()
        {
            /* use factory methods */
        }

        private void Fetch(SafeDataReader dr)
        {
            // ID, Name, ParentID, ParentName and ParentType become null when their column is
            // DBNull, while Guid, Type and ParentGuid are read without that check.
            ID = (!dr.IsDBNull("ID")) ? dr.GetString("ID") : null;
            Guid = dr.GetGuid("Guid");
            Name = (!dr.IsDBNull("Name")) ? dr.GetString("Name") : null;
            Type = dr.GetString("Type");
            ParentID = (!dr.IsDBNull("ParentID")) ? dr.GetString("ParentID") : null;
            ParentGuid = dr.GetGuid("ParentGuid");
            ParentName = (!dr.IsDBNull("ParentName")) ? dr.GetString("ParentName") : null;
            ParentType = (!dr.IsDBNull("ParentType")) ? dr.GetString("ParentType") : null;

            var args = new DataPortalHookArgs(dr);
        }
    }
}
