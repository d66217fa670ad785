using System;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// This child business object represents a Response to an Assessment. 
    /// </summary>
    [Serializable]
    public class ArtifactValue : BusinessBase<ArtifactValue>


    {
        #region Business Properties and Methods

        #region Id

        /// <summary>
        /// Maintains metadata about <see cref="ArtifactResultId"/> .
        /// </summary>
        public static readonly PropertyInfo<Guid> ArtifactResultIdProperty = RegisterProperty<Guid>(p => p.ArtifactResultId, "Artifact Result Id");

        /// <summary>
        /// The Id of the ArtifactResult
        /// </summary>
        public Guid ArtifactResultId
        {
            get { return GetProperty(ArtifactResultIdProperty); }
            set { SetProperty(ArtifactResultIdProperty, value); }
        }


        #endregion

        #region ArtifactTypeId

        /// <summary>
        /// Maintains metadata about <see cref="ArtifactTypeId"/> .
        /// </summary>
        public static readonly PropertyInfo<byte> ArtifactTypeIdProperty = RegisterProperty<byte>(p => p.ArtifactTypeId, "Artifact Type Id");

        /// <summary>
        /// The Type of the Artifact this instance contains
        /// </summary>
        public byte ArtifactTypeId
        {
            get { return GetProperty(ArtifactTypeIdProperty); }
            set { SetProperty(ArtifactTypeIdProperty, value); }
        }


        #endregion

        #region MIMEType

        /// <summary>
        /// Maintains metadata about <see cref="MIMEType"/>.
        /// </summary>
        public static readonly PropertyInfo<string> MIMETypeProperty = RegisterProperty<string>(p => p.MIMEType, "MIMEType");

        /// <summary>
        /// The MIMETYpe of the BinaryData
        /// </summary>
        public string MIMEType
        {
            get { return GetProperty(MIMETypeProperty); }
            set { SetProperty(MIMETypeProperty, value); }
        }


        #endregion

        #region BinaryValue

        /// <summary>
        /// Maintains metadata about <see cref="BinaryArtifactValue"/>.
        /// </summary>
        public static readonly PropertyInfo<byte[]> BinaryArtifactValueProperty = RegisterProperty<byte[]>(p => p.BinaryArtifactValue, "Binary Artifact Value");

        /// <summary>
        /// The Value associated with the ArtifactResult
        /// </summary>
        public byte[] BinaryArtifactValue
        {
            get { return GetProperty(BinaryArtifactValueProperty); }
            set { SetProperty(BinaryArtifactValueProperty, value); }
        }


        #endregion

        #region TextValue

        /// <summary>
        /// Maintains metadata about <see cref="TextArtifactValue"/>.
        /// </summary>
        public static readonly PropertyInfo<string> TextArtifactValueProperty = RegisterProperty<string>(p => p.TextArtifactValue, "Text Artifact Value");

        /// <summary>
        /// The Value associated with the ArtifactResult
        /// </summary>
        public string TextArtifactValue
        {
            get { return GetProperty(TextArtifactValueProperty); }
            set { SetProperty(TextArtifactValueProperty, value); }
        }


        #endregion

        #region ReferenceValue

        /// <summary>
        /// Maintains metadata about <see cref="ReferenceArtifactValue"/>.
        /// </summary>
        public static readonly PropertyInfo<string> ReferenceArtifactValueProperty = RegisterProperty<string>(p => p.ReferenceArtifactValue, "Reference Artifact Value");

        /// <summary>
        /// The Value associated with the ArtifactResult
        /// </summary>
        public string ReferenceArtifactValue
        {
            get { return GetProperty(ReferenceArtifactValueProperty); }
            set { SetProperty(ReferenceArtifactValueProperty, value); }
        }


        #endregion

        #region DisplayName

        /// <summary>
        /// Maintains metadata about <see cref="ArtifactDisplayName"/>.
        /// </summary>
        public static readonly PropertyInfo<string> ArtifactDisplayNameProperty = RegisterProperty<string>(p => p.ArtifactDisplayName, "Artifact Display Name");

        /// <summary>
        /// The Value associated with the ArtifactResult
        /// </summary>
        public string ArtifactDisplayName
        {
            get { return GetProperty(ArtifactDisplayNameProperty); }
            set { SetProperty(ArtifactDisplayNameProperty, value); }
        }


        #endregion

        #region InternalName

        /// <summary>
        /// Maintains metadata about <see cref="ArtifactInternalName"/>.
        /// </summary>
        public static readonly PropertyInfo<string> ArtifactInternalNameProperty = RegisterProperty<string>(p => p.ArtifactInternalName, "Artifact Internal Name");

        /// <summary>
        /// The Value associated with the ArtifactResult
        /// </summary>
        public string ArtifactInternalName
        {
            get { return GetProperty(ArtifactInternalNameProperty); }
            set { SetProperty(ArtifactInternalNameProperty, value); }
        }


        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// New children start with defaults from Child_Create and are treated as new, so saving
        /// them runs Child_Insert.
        /// </summary>
        internal static ArtifactValue NewArtifactValue()
        {
            return DataPortal.CreateChild<ArtifactValue>();
        }

        internal static ArtifactValue GetArtifactValue(SafeDataReader dr)
        {
            // Created directly rather than through the data portal, so Child_Create defaults do
            // not run for fetched objects.
            ArtifactValue obj = new ArtifactValue();
            // DataPortal.Create()/CreateChild() calls this
            // through a private method, so CreateChild() won't 
            // call this. But we can manually call it if we
            // want.
            obj.MarkAsChild();
            obj.Fetch(dr);
            // MarkOld flags the object as existing and clean, so the property loads in Fetch do
            // not make a later save insert it again; it must come after Fetch.
            obj.MarkOld();
            // Rules are checked after loading because LoadProperty does not run business rules.
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private so instances come only from the factory methods; every instance is a child and
        /// is saved through its parent list.
        /// </summary>
        private ArtifactValue()
        {
            /* require use of factory methods */
            MarkAsChild();
        }

        #endregion

        #region DataPortal Hooks

        /// <summary>
        /// Allows the business object to initialize defaults when it is created. 
        /// </summary>
        [RunLocal]
        protected override void Child_Create()

        {

            // BinaryArtifactValue and ArtifactTypeId are not reset here, so they keep their
            // defaults (null and 0).
            LoadProperty<Guid>(ArtifactResultIdProperty,Guid.Empty);
            LoadProperty<string>(MIMETypeProperty, null);
            LoadProperty<string>(TextArtifactValueProperty, null);
            LoadProperty<string>(ReferenceArtifactValueProperty, null);
            LoadProperty<string>(ArtifactDisplayNameProperty, null);
            LoadProperty<string>(ArtifactInternalNameProperty, null);
            DataPortalHookArgs args = new DataPortalHookArgs();
            base.Child_Create();
        }

        #endregion

        #region Data Access
        /// <summary>
        /// Populate and initialize simple properties
        /// with data provided.
        /// </summary>
        /// <param name="dr">DataReader containing the data</param>
        private void Fetch(SafeDataReader dr)
        {

            // assign local variables to properties

            LoadProperty<Guid>(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
            // ArtifactResultId and ArtifactTypeId are read without a null check, so those columns
            // must never be NULL.
            LoadProperty<byte>(ArtifactTypeIdProperty, dr.GetByte("ArtifactTypeId"));

            LoadProperty<string>(MIMETypeProperty, !dr.IsDBNull("MIMEType") ? dr.GetString("MIMEType") : null);
            // The "as" cast turns a DBNull value into null instead of throwing.
            LoadProperty<byte[]>(BinaryArtifactValueProperty, dr.GetValue("BinaryArtifactValue") as byte[]);
            LoadProperty<string>(TextArtifactValueProperty, !dr.IsDBNull("TextArtifactValue") ? dr.GetString("TextArtifactValue") : null);
            LoadProperty<string>(ReferenceArtifactValueProperty, !dr.IsDBNull("ReferenceArtifactValue") ? dr.GetString("ReferenceArtifactValue") : null);
            LoadProperty<string>(ArtifactDisplayNameProperty, !dr.IsDBNull("ArtifactDisplayName") ? dr.GetString("ArtifactDisplayName") : null);
            LoadProperty<string>(ArtifactInternalNameProperty, !dr.IsDBNull("ArtifactInternalName") ? dr.GetString("ArtifactInternalName") : null);
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }


        /// <summary>
        /// Insert a new ArtifactValue
        /// </summary>
        private void Child_Insert()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.AddArtifactValue", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;


                    // add each parameter and value from the business object.
                    command.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    command.Parameters.AddWithValue("@ArtifactTypeId", ReadProperty(ArtifactTypeIdProperty)).DbType = DbType.Byte;
                    // Null strings are sent as DBNull so the procedure receives SQL NULL rather
                    // than a missing parameter.
                    command.Parameters.AddWithValue("@MIMEType", ReadProperty(MIMETypeProperty) != null ? (object)ReadProperty(MIMETypeProperty) : DBNull.Value).DbType = DbType.String;
                    // BinaryArtifactValue is sent as DBNull when null, like the string
                    // parameters.
                    command.Parameters.AddWithValue("@BinaryArtifactValue", (object)ReadProperty(BinaryArtifactValueProperty) ?? DBNull.Value).DbType = DbType.Binary;
                    command.Parameters.AddWithValue("@TextArtifactValue", ReadProperty(TextArtifactValueProperty) != null ? (object)ReadProperty(TextArtifactValueProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ReferenceArtifactValue", ReadProperty(ReferenceArtifactValueProperty) != null ? (object)ReadProperty(ReferenceArtifactValueProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty(ArtifactDisplayNameProperty) != null ? (object)ReadProperty(ArtifactDisplayNameProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty(ArtifactInternalNameProperty) != null ? (object)ReadProperty(ArtifactInternalNameProperty) : DBNull.Value).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(command);

                    // Opens its own connection manager rather than sharing one with the parent
                    // list.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update an existing ArtifactValue
        /// </summary>
        private void Child_Update()
        {
            // Sends the same parameter set as Child_Insert; ArtifactResultId is the only key
            // passed, so it identifies the row to update.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.UpdateArtifactValue", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // add each parameter and value from the business object.
                    command.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;
                    command.Parameters.AddWithValue("@ArtifactTypeId", ReadProperty(ArtifactTypeIdProperty)).DbType = DbType.Byte;
                    command.Parameters.AddWithValue("@MIMEType", ReadProperty(MIMETypeProperty) != null ? (object)ReadProperty(MIMETypeProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@BinaryArtifactValue", (object)ReadProperty(BinaryArtifactValueProperty) ?? DBNull.Value).DbType = DbType.Binary;
                    command.Parameters.AddWithValue("@TextArtifactValue", ReadProperty(TextArtifactValueProperty) != null ? (object)ReadProperty(TextArtifactValueProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ReferenceArtifactValue", ReadProperty(ReferenceArtifactValueProperty) != null ? (object)ReadProperty(ReferenceArtifactValueProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty(ArtifactDisplayNameProperty) != null ? (object)ReadProperty(ArtifactDisplayNameProperty) : DBNull.Value).DbType = DbType.String;
                    command.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty(ArtifactInternalNameProperty) != null ? (object)ReadProperty(ArtifactInternalNameProperty) : DBNull.Value).DbType = DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(command);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self deletes the ArtfiactValue object from database.
        /// </summary>
        private void Child_DeleteSelf()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.DeleteArtifactValue", connectionManager.Connection))
                {
                    // An empty ArtifactResultId is sent as NULL, so a value created but never
                    // given an id deletes with a NULL key.
                    command.CommandType = CommandType.StoredProcedure;

                    // add the id value as a parameter. We will always delete
                    // the artifact whose id matches the object's id
                    command.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty).Equals(Guid.Empty) ? DBNull.Value : (object)ReadProperty(ArtifactResultIdProperty)).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    command.ExecuteNonQuery();

                }
            }
        }
        #endregion


    }
}
