using System;
using System.Collections.Generic;
using System.Linq;
using Csla;
using Alvovio.AM.Util;
using System.Security.Cryptography;



namespace Alvovio.AM.Business
{
    //=========================================================================================
    /// <summary>
    /// List of OCIL ids found in the database.
    /// </summary>
#if !BUSINESSTEST
    [Serializable()]
#endif
    public class FindOCILId : BusinessListBase<FindOCILId, DBOCILId>
    {
        public static bool CyclicReferenceExists { get; private set; }

        private bool _cyclicReferenceExists;

        /// <summary>
        /// Checks if the Id exists in list of ids
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns>true if exists in list else false</returns>
        public bool Contains(string id)
        {
            foreach (DBOCILId findOCILId in this)
            {
                if (findOCILId.Id == id)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Finds the item with the given id, ignoring case.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns>The matching item, or null if none is found.</returns>
        public DBOCILId ContainsEx(string id)
        {
            DBOCILId foundObj = null;
            foreach (DBOCILId findOCILId in this)
            {
                if (string.Compare(findOCILId.Id, id, true) == 0)
                {
                    foundObj = findOCILId;
                    break;
                }
            }

            return foundObj;
        }


        /// <summary>
        /// Loads a <see cref="FindOCILId"/> collection from the database.
        /// </summary>
        /// <returns>Object which holds the Ids</returns>
        public static FindOCILId ValidateIdForOCILXML(string sOCILXML)
        {
            return DataPortal.Fetch<FindOCILId>(new FindIdCriteria(ValidateIDType.OCILXML, sOCILXML));
        }

        public static FindOCILId ValidateIdForXMLQ(string sXMLQ)
        {
            return DataPortal.Fetch<FindOCILId>(new FindIdCriteria(ValidateIDType.XMLQ, sXMLQ));
        }

        /// <summary>
        /// Gets the duplicate ocil id list.
        /// </summary>
        /// <param name="sXMLQ">The s XMLQ.</param>
        public static FindOCILId GetDuplicateOcilIdList(string sXMLQ)
        {
            return DataPortal.Fetch<FindOCILId>(new FindIdCriteria(ValidateIDType.XMLQ_DupIdCount, sXMLQ));
        }

        /// <summary>
        /// Checks for cyclic reference.
        /// </summary>
        /// <param name="sOCILXML">The s OCIL XML.</param>
        public static bool CheckForCyclicReference(string sOCILXML)
        {
            FindOCILId result = DataPortal.Fetch<FindOCILId>(new CyclicReferenceCriteria(sOCILXML));
            return result._cyclicReferenceExists;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FindOCILId"/> class.
        /// </summary>
        private FindOCILId()
        {
            /* Require use of factory methods */
            bool oldRaiseListChangedEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = oldRaiseListChangedEvents;
        }

#if !BUSINESSTEST
        [RunLocal]
        protected override void Child_Create()
        {
            MarkAsChild();
            base.Child_Create();
        }

        /// <summary>
        /// Loads a collection of <see cref="FindOCILId"/> objects from the data source.
        /// </summary>
        /// <param name="criteria">The criteria/criterion which will be used as the
        /// WHERE clause.</param>
        protected void DataPortal_Fetch(FindIdCriteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.ValidateOCILIds", ctx.Connection))
                {
                    cmd.Connection = ctx.Connection;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    new DataPortalHookArgs(cmd);
                    switch (criteria.ValidateIDType)
                    {
                        case ValidateIDType.OCILXML:
                            {
                                cmd.CommandText = "RAM.FindIdForOCILXMLIfExist";
                                cmd.Parameters.AddWithValue("@OcilXml", criteria.XMlData).DbType = System.Data.DbType.String;
                                LoadCollection(cmd);
                            }
                            break;
                        case ValidateIDType.XMLQ:
                            {
                                cmd.CommandText = "RAM.FindIdForXMLQIfExist";
                                cmd.Parameters.AddWithValue("@XmlqXml", criteria.XMlData).DbType = System.Data.DbType.String;
                                LoadCollection(cmd);
                            }
                            break;
                        case ValidateIDType.XMLQ_DupIdCount:
                            {
                                cmd.CommandText = "RAM.GetDuplicateOcilIdList";
                                cmd.Parameters.AddWithValue("@XmlqXml", criteria.XMlData).DbType = System.Data.DbType.String;
                                LoadCollection_DupIdCount(cmd);
                            }
                            break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Checks the OCIL XML for circular references and sets <see cref="CyclicReferenceExists"/>.
        /// </summary>
        /// <param name="cyclicRef">The criteria holding the OCIL XML.</param>
        protected void DataPortal_Fetch(CyclicReferenceCriteria cyclicRef)
        {
            int returnValue = 0; 
            CyclicReferenceExists = false;
            SqlConnectionManager ctx = null;


            using (ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.CheckCircularRefForOCILXML", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@OcilXml", cyclicRef.XMlData).DbType = System.Data.DbType.String;

                     System.Data.SqlClient.SqlParameter returnParameter = new System.Data.SqlClient.SqlParameter("RETURN_VALUE", System.Data.SqlDbType.Int);
                     returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;
                     cmd.Parameters.Add(returnParameter);

                     using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
                    {
                        dr.Read();                        
                    }

                    returnValue = (int)returnParameter.Value;
                }
            }

            _cyclicReferenceExists = (returnValue == -1);
            if (returnValue == -1)
            {
                CyclicReferenceExists = true;
            }
        }

        /// <summary>
        /// Loads a <see cref="DBOCILId"/> collection from the database.
        /// </summary>       
        private void LoadCollection(System.Data.SqlClient.SqlCommand cmd)
        {
            using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void LoadCollection_DupIdCount(System.Data.SqlClient.SqlCommand cmd)
        {
            using (var dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch_DupIdCount(dr);
            }
        }


        private void Fetch(Csla.Data.SafeDataReader dr)
        {
            bool oldRaiseListChangedEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            
            while (dr.Read())
                Add(DBOCILId.GetDuplicateOCILId(dr));
            RaiseListChangedEvents = oldRaiseListChangedEvents;
        }

        private void Fetch_DupIdCount(Csla.Data.SafeDataReader dr)
        {
            bool oldRaiseListChangedEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
                Add(DBOCILId.GetDuplicateOCILId_DupIdCount(dr));
            RaiseListChangedEvents = oldRaiseListChangedEvents;
        }
#endif
    }
    [Serializable()]
    public class FindIdCriteria
    {
        public string XMlData { get; private set; }
        public ValidateIDType ValidateIDType { get; private set; }

        public FindIdCriteria(ValidateIDType type, string XMlData)
        {           
            this.ValidateIDType = type;
            this.XMlData = XMlData;
        }
    }

    [Serializable()]
    public class CyclicReferenceCriteria
    {
        public string XMlData { get; private set; }

        public CyclicReferenceCriteria(string sOcilXML)
        {
            XMlData = sOcilXML;
        }
    }
}
