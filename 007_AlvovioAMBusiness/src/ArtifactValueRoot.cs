using System;
using System.Data;
using System.Data.SqlClient;
using Alvovio.AM.Util;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// ArtifactValueRoot (editable root business object).
	/// </summary>
	[Serializable()]
	public partial class ArtifactValueRoot : BusinessBase<ArtifactValueRoot>
	{
	
		#region Business Methods
		
		/// <summary>
		/// Maintains metadata about <see cref="ArtifactResultId"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.Guid> ArtifactResultIdProperty = RegisterProperty<System.Guid>(p => p.ArtifactResultId, "Artifact Result Id");
		/// <summary>
		/// Gets the Artifact Result Id.
		/// </summary>
		/// <value>The Artifact Result Id.</value>
		public System.Guid ArtifactResultId
		{
			// SetProperty marks the object dirty and runs the rules for this property. Assigning
			// the same value it already holds does not mark it dirty.
			get { return GetProperty<System.Guid>(ArtifactResultIdProperty); }
			set { SetProperty<System.Guid>(ArtifactResultIdProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="ArtifactTypeId"/> property.
		/// </summary>
		public static readonly PropertyInfo<byte> ArtifactTypeIdProperty = RegisterProperty<byte>(p => p.ArtifactTypeId, "Artifact Type Id");
		/// <summary>
		/// Gets the Artifact Type Id.
		/// </summary>
		/// <value>The Artifact Type Id.</value>
		public byte ArtifactTypeId
		{
			get { return GetProperty<byte>(ArtifactTypeIdProperty); }
			// ArtifactTypeId is a byte, so it holds 0 to 255 and is sent as DbType.Byte on insert
			// and update.
			set { SetProperty<byte>(ArtifactTypeIdProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="MIMEType"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> MIMETypeProperty = RegisterProperty<System.String>(p => p.MIMEType, "MIMEType");
		/// <summary>
		/// Gets the MIMEType.
		/// </summary>
		/// <value>The MIMEType.</value>
		public string MIMEType
		{
			get { return GetProperty<System.String>(MIMETypeProperty); }
			set { SetProperty<System.String>(MIMETypeProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="BinaryArtifactValue"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.Byte[]> BinaryArtifactValueProperty = RegisterProperty<System.Byte[]>(p => p.BinaryArtifactValue, "Binary Artifact Value");
		/// <summary>
		/// Gets the Binary Artifact Value.
		/// </summary>
		/// <value>The Binary Artifact Value.</value>
		public byte[] BinaryArtifactValue
		{
			// The array is returned by reference. Changing its contents in place does not go
			// through SetProperty, so the object is not marked dirty by that change.
			get { return GetProperty<System.Byte[]>(BinaryArtifactValueProperty); }
			set { SetProperty<System.Byte[]>(BinaryArtifactValueProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="TextArtifactValue"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> TextArtifactValueProperty = RegisterProperty<System.String>(p => p.TextArtifactValue, "Text Artifact Value");
		/// <summary>
		/// Gets the Text Artifact Value.
		/// </summary>
		/// <value>The Text Artifact Value.</value>
		public string TextArtifactValue
		{
			get { return GetProperty<System.String>(TextArtifactValueProperty); }
			set { SetProperty<System.String>(TextArtifactValueProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="ReferenceArtifactValue"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> ReferenceArtifactValueProperty = RegisterProperty<System.String>(p => p.ReferenceArtifactValue, "Reference Artifact Value");
		/// <summary>
		/// Gets the Reference Artifact Value.
		/// </summary>
		/// <value>The Reference Artifact Value.</value>
		public string ReferenceArtifactValue
		{
			get { return GetProperty<System.String>(ReferenceArtifactValueProperty); }
			set { SetProperty<System.String>(ReferenceArtifactValueProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="ArtifactDisplayName"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> ArtifactDisplayNameProperty = RegisterProperty<System.String>(p => p.ArtifactDisplayName, "Artifact Display Name");
		/// <summary>
		/// Gets the Artifact Display Name.
		/// </summary>
		/// <value>The Artifact Display Name.</value>
		public string ArtifactDisplayName
		{
			get { return GetProperty<System.String>(ArtifactDisplayNameProperty); }
			set { SetProperty<System.String>(ArtifactDisplayNameProperty, value);}
		} 
		
		/// <summary>
		/// Maintains metadata about <see cref="ArtifactInternalName"/> property.
		/// </summary>
		public static readonly PropertyInfo<System.String> ArtifactInternalNameProperty = RegisterProperty<System.String>(p => p.ArtifactInternalName, "Artifact Internal Name");
		/// <summary>
		/// Gets the Artifact Internal Name.
		/// </summary>
		/// <value>The Artifact Internal Name.</value>
		public string ArtifactInternalName
		{
			get { return GetProperty<System.String>(ArtifactInternalNameProperty); }
			set { SetProperty<System.String>(ArtifactInternalNameProperty, value);}
		} 
		
 
		#endregion //Business Methods
 
		#region Factory Methods
 
		/// <summary>
		/// Factory method. Creates a new <see cref="ArtifactValueRoot"/> object.
		/// </summary>
		/// <returns>A reference to the created <see cref="ArtifactValueRoot"/> object.</returns>
		public static ArtifactValueRoot NewArtifactValueRoot()
		{
			// DataPortal_Create is marked RunLocal, so creation runs where it is called and does
			// not touch the database.
			return DataPortal.Create<ArtifactValueRoot>();
		}
 
		/// <summary>
		/// Factory method. Loads a <see cref="ArtifactValueRoot"/> object, based on given parameters.
		/// </summary>
		/// <param name="artifactResultId">The ArtifactResultId parameter of the ArtifactValueRoot to fetch.</param>
		/// <returns>A reference to the fetched <see cref="ArtifactValueRoot"/> object.</returns>
		public static ArtifactValueRoot GetArtifactValueRoot(System.Guid artifactResultId)
		{
			// When no row matches artifactResultId, this still returns an object. It has an empty
			// ArtifactResultId, so callers must check the key rather than expect an exception.
			return DataPortal.Fetch<ArtifactValueRoot>(artifactResultId);
		}
 
		/// <summary>
		/// Factory method. Deletes a <see cref="ArtifactValueRoot"/> object, based on given parameters.
		/// </summary>
		/// <param name="artifactResultId">The ArtifactResultId of the ArtifactValueRoot to delete.</param>
		public static void DeleteArtifactValueRoot(System.Guid artifactResultId)
		{
			// This deletes by key without loading the object first. No rules run and no fetch
			// hooks fire, only OnDeletePre and OnDeletePost.
			DataPortal.Delete<ArtifactValueRoot>(artifactResultId);
		}
		
		#endregion //Factory Methods
		
		#region Constructor
	
		/// <summary>
		/// Initializes a new instance of the <see cref="ArtifactValueRoot"/> class.
		/// </summary>
		/// <remarks> Do not use to create a Csla object. Use factory methods instead.</remarks>
		private ArtifactValueRoot()
		{ /* require use of factory methods */ }
		
		#endregion //Constructor
		
		#region Data Access

		/// <summary>
		/// Called when creating a new object to set the default values of properties.
		/// </summary>
		[RunLocal]
		protected override void DataPortal_Create()
		{			
			// ArtifactTypeId and BinaryArtifactValue are not set here, so a new object starts with
			// 0 and null for them, which are the CLR defaults.
			LoadProperty<System.Guid>(ArtifactResultIdProperty, System.Guid.Empty);
			LoadProperty<System.String>(MIMETypeProperty, (string)null);
			LoadProperty<System.String>(TextArtifactValueProperty, (string)null);
			LoadProperty<System.String>(ReferenceArtifactValueProperty, (string)null);
			LoadProperty<System.String>(ArtifactDisplayNameProperty, (string)null);
			LoadProperty<System.String>(ArtifactInternalNameProperty, (string)null);
			
		
			// OnCreate runs after the defaults are loaded, so a partial implementation can
			// override any of them.
			var args = new DataPortalHookArgs();
			OnCreate(args);
			// The base call comes last so that rule checking in CSLA sees the values set both
			// above and in OnCreate.
			base.DataPortal_Create();
		}

		/// <summary>
		/// Loads a <see cref="ArtifactValueRoot"/> object, based on given parameters.
		/// </summary>
		/// <param name="artifactResultId">The ArtifactResultId parameter of the ArtifactValueRoot to fetch.</param>
		protected void DataPortal_Fetch(System.Guid artifactResultId)
		{
			// SqlConnectionManager is disposed at the end of the block. Nested data access within
			// that scope that uses the same connection string reuses this connection instead of
			// opening a new one.
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using(var cmd = SQLHelper.GetCommand("RAM.GetArtifactValueListForArtifactValueId", ctx.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@ArtifactResultId", artifactResultId).DbType = DbType.Guid;
					var args = new DataPortalHookArgs(cmd, artifactResultId);
					// OnFetchPre receives the command before it executes, so a hook can still add
					// or change parameters.
					OnFetchPre(args);
					// This overload runs the query itself. The reader is closed before
					// OnFetchPost, so a post-fetch hook cannot read from it.
					Fetch(cmd);
					OnFetchPost(args);
				}
			}
		
			// Rules are checked after the connection has been released, against the values just
			// loaded. A missing row therefore leaves the object checked against its defaults.
			BusinessRules.CheckRules();
		}
		
		private void Fetch(SqlCommand cmd)
		{
			// SafeDataReader wraps the reader. For value types, its typed getters return defaults
			// on NULL instead of throwing, which is why ArtifactTypeId needs no IsDBNull test.
			using (var dr = new SafeDataReader(cmd.ExecuteReader()))
			{
				// Only the first row is read. If the procedure returns no rows, no property is
				// loaded, and the object keeps its defaults (an empty ArtifactResultId and null
				// values) without any error being raised.
				if (dr.Read())
				{
					Fetch(dr);
				}
			}
		}
		
		/// <summary>
		/// Loads a <see cref="ArtifactValueRoot"/> object from the given SafeDataReader.
		/// </summary>
		/// <param name="dr">The SafeDataReader to use.</param>
		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			LoadProperty<System.Guid>(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
			LoadProperty<System.Byte>(ArtifactTypeIdProperty, dr.GetByte("ArtifactTypeId"));
			// LoadProperty is used instead of the setters, so loaded values do not mark the object
			// dirty or trigger rules one by one. Rules run once after the fetch.
			LoadProperty<System.String>(MIMETypeProperty, dr.IsDBNull("MIMEType") ? null : dr.GetString("MIMEType"));
			// Unlike the string columns, there is no IsDBNull test here. The "as" cast turns a
			// DBNull into a null array, while a real varbinary value comes through as byte[].
			LoadProperty<System.Byte[]>(BinaryArtifactValueProperty, (dr.GetValue("BinaryArtifactValue") as byte[]));
			LoadProperty<System.String>(TextArtifactValueProperty, dr.IsDBNull("TextArtifactValue") ? null : dr.GetString("TextArtifactValue"));
			LoadProperty<System.String>(ReferenceArtifactValueProperty, dr.IsDBNull("ReferenceArtifactValue") ? null : dr.GetString("ReferenceArtifactValue"));
			LoadProperty<System.String>(ArtifactDisplayNameProperty, dr.IsDBNull("ArtifactDisplayName") ? null : dr.GetString("ArtifactDisplayName"));
			LoadProperty<System.String>(ArtifactInternalNameProperty, dr.IsDBNull("ArtifactInternalName") ? null : dr.GetString("ArtifactInternalName"));
			
		
			var args = new DataPortalHookArgs(dr);
			// Hooks here can read extra columns, because the reader is still open until
			// Fetch(SqlCommand) disposes it.
			OnFetchRead(args);
		}

		/// <summary>
		/// Inserts a new <see cref="ArtifactValueRoot"/> object in the database.
		/// </summary>
		protected override void DataPortal_Insert()
		{
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using(var cmd = SQLHelper.GetCommand("RAM.AddArtifactValue", ctx.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// The key sent is whatever ArtifactResultId holds at save time. A new object
					// whose key was never set sends Guid.Empty.
					cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty<System.Guid>(ArtifactResultIdProperty)).DbType = DbType.Guid;
					cmd.Parameters.AddWithValue("@ArtifactTypeId", ReadProperty<System.Byte>(ArtifactTypeIdProperty)).DbType = DbType.Byte;
					// A null string is swapped for DBNull.Value because ADO.NET treats a parameter
					// whose Value is null as not supplied at all. The procedure would then use its
					// default or fail, instead of storing NULL. The same rule holds for every
					// nullable string below and in DataPortal_Update.
					cmd.Parameters.AddWithValue("@MIMEType", ReadProperty<System.String>(MIMETypeProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(MIMETypeProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@BinaryArtifactValue", ReadProperty<System.Byte[]>(BinaryArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.Byte[]>(BinaryArtifactValueProperty)).DbType = DbType.Binary;
					cmd.Parameters.AddWithValue("@TextArtifactValue", ReadProperty<System.String>(TextArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(TextArtifactValueProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ReferenceArtifactValue", ReadProperty<System.String>(ReferenceArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ReferenceArtifactValueProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty<System.String>(ArtifactDisplayNameProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ArtifactDisplayNameProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty<System.String>(ArtifactInternalNameProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ArtifactInternalNameProperty)).DbType = DbType.String;
				
					
					var args = new DataPortalHookArgs(cmd);
					// OnInsertPre runs after all parameters are added and before execution. The
					// same ordering applies to the update and delete hooks.
					OnInsertPre(args);
					cmd.ExecuteNonQuery();
					// Nothing is read back from the command after execution. Values the procedure
					// may generate do not reach this object unless OnInsertPost loads them.
					OnInsertPost(args);
				}
			}
		}

		/// <summary>
		/// Updates in the database all changes made to the <see cref="ArtifactValueRoot"/> object.
		/// </summary>
		protected override void DataPortal_Update()
		{
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using(var cmd = SQLHelper.GetCommand("RAM.UpdateArtifactValue", ctx.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// The current ArtifactResultId is passed as given. If the property is changed
					// after fetching, the update is issued with the new value, not the one
					// originally loaded.
					cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty<System.Guid>(ArtifactResultIdProperty)).DbType = DbType.Guid;
					cmd.Parameters.AddWithValue("@ArtifactTypeId", ReadProperty<System.Byte>(ArtifactTypeIdProperty)).DbType = DbType.Byte;
					cmd.Parameters.AddWithValue("@MIMEType", ReadProperty<System.String>(MIMETypeProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(MIMETypeProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@BinaryArtifactValue", ReadProperty<System.Byte[]>(BinaryArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.Byte[]>(BinaryArtifactValueProperty)).DbType = DbType.Binary;
					cmd.Parameters.AddWithValue("@TextArtifactValue", ReadProperty<System.String>(TextArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(TextArtifactValueProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ReferenceArtifactValue", ReadProperty<System.String>(ReferenceArtifactValueProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ReferenceArtifactValueProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ArtifactDisplayName", ReadProperty<System.String>(ArtifactDisplayNameProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ArtifactDisplayNameProperty)).DbType = DbType.String;
					cmd.Parameters.AddWithValue("@ArtifactInternalName", ReadProperty<System.String>(ArtifactInternalNameProperty) == null ? (object)DBNull.Value : ReadProperty<System.String>(ArtifactInternalNameProperty)).DbType = DbType.String;
				
					var args = new DataPortalHookArgs(cmd);
					OnUpdatePre(args);
					cmd.ExecuteNonQuery();
					OnUpdatePost(args);
				}
			}
		}
		
		/// <summary>
		/// Self deletes the <see cref="ArtifactValueRoot"/> object from database.
		/// </summary>
		protected override void DataPortal_DeleteSelf()
		{
			// Self-delete is keyed only by the current ArtifactResultId, so the property must
			// still hold the stored key when the object is deleted.
			DataPortal_Delete(ArtifactResultId);
		}

		/// <summary>
		/// Deletes the <see cref="ArtifactValueRoot"/> object from database based on a primary key.
		/// </summary>
		protected void DataPortal_Delete(System.Guid id)
		{
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using(var cmd = SQLHelper.GetCommand("RAM.DeleteArtifactValue", ctx.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@ArtifactResultId", id).DbType = DbType.Guid;
					var args = new DataPortalHookArgs(cmd, id);
					OnDeletePre(args);
					cmd.ExecuteNonQuery();
					OnDeletePost(args);
				}
			}
		}

		#endregion //Data Access

		#region Pseudo Events

		/// <summary>
		/// Occurs after setting all defaults for object creation.
		/// </summary>
		partial void OnCreate(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after setting query parameters and before the fetch operation.
		/// </summary>
		partial void OnFetchPre(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after the fetch operation (object or collection is fully loaded and set up).
		/// </summary>
		partial void OnFetchPost(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after the low level fetch operation, before the data reader is destroyed.
		/// </summary>
		partial void OnFetchRead(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after setting query parameters and before the insert operation.
		/// </summary>
		partial void OnInsertPre(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after the insert operation, before setting back row identifiers (ID and Timestamp) and Commit.
		/// </summary>
		partial void OnInsertPost(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after setting query parameters and before the update operation.
		/// </summary>
		partial void OnUpdatePre(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after the update operation, before setting back row identifiers (Timestamp) and Commit.
		/// </summary>
		partial void OnUpdatePost(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after setting query parameters and before the delete operation.
		/// </summary>
		partial void OnDeletePre(DataPortalHookArgs e);

		/// <summary>
		/// Occurs after the delete operation, before Commit.
		/// </summary>
		partial void OnDeletePost(DataPortalHookArgs e);

		#endregion //Pseudo Events

	}
}
