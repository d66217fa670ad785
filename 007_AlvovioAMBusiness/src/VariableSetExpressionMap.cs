/*
 * Represents one row that links a set expression type, a variable question type and a permitted
 * variable data type, all three held as byte ids. Unlike the child classes beside it, it is never
 * marked as a child, so saves run through DataPortal_Insert and DataPortal_Update. Both first
 * require admin or power-user rights and then pass all three values to a stored procedure. Fetch
 * copies the same three columns from a reader row with LoadProperty, so no rules or change
 * tracking fire while loading.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	[Serializable()]
	public class VariableSetExpressionMap : BusinessBase<VariableSetExpressionMap>
	{
		#region Business Methods

		public static readonly PropertyInfo<byte> SetExpressionTypeIdProperty = RegisterProperty<byte>(p => p.SetExpressionTypeId,
			"Set Expression Type Id");
		public byte SetExpressionTypeId
		{
			get { return GetProperty(SetExpressionTypeIdProperty); }
            set { SetProperty(SetExpressionTypeIdProperty, value); }
		}

		public static readonly PropertyInfo<byte> VariableQuestionTypeIdProperty = RegisterProperty<byte>(p => p.VariableQuestionTypeId,
			"Variable Question Type Id");
		public byte VariableQuestionTypeId
		{
			get { return GetProperty(VariableQuestionTypeIdProperty); }
            set { SetProperty(VariableQuestionTypeIdProperty, value); }
		}

		public static readonly PropertyInfo<byte> PermittedVariableDataTypeProperty = RegisterProperty<byte>(p => p.PermittedVariableDataType,
			"Permitted Variable Data Type");
		public byte PermittedVariableDataType
		{
			get { return GetProperty(PermittedVariableDataTypeProperty); }
            set { SetProperty(PermittedVariableDataTypeProperty, value); }
		}

		#endregion
  
		#region Constructor

		/// <summary>
		/// Creates a new <see cref="VariableSetExpressionMap" /> object.
		/// </summary>
		private VariableSetExpressionMap()
		{
			// prevent direct creation
		}
		

		#endregion

		#region Data Access


		/// <summary>
		/// Loads a VariableSetExpressionMap object from the given SafeDataReader.
		/// </summary>
		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			LoadProperty(SetExpressionTypeIdProperty, dr.GetByte("SetExpressionTypeId"));
			// Columns are read by name, so the reader must return all three. SafeDataReader yields
			// 0 for a NULL column instead of throwing.
			LoadProperty(VariableQuestionTypeIdProperty, dr.GetByte("VariableQuestionTypeId"));
			LoadProperty(PermittedVariableDataTypeProperty, dr.GetByte("PermittedVariableDataType"));
            var args = new DataPortalHookArgs(dr);
		}

		/// <summary>
		/// Inserts a new VariableSetExpressionMap object in the database.
		/// </summary>
		protected override void DataPortal_Insert()
		{
            // Authorization is checked before the connection is opened.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddVariableSetExpressionMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Each value is sent as DbType.Byte, matching the byte properties.
                    cmd.Parameters.AddWithValue("@SetExpressionTypeId", ReadProperty(SetExpressionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@VariableQuestionTypeId", ReadProperty(VariableQuestionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@PermittedVariableDataType", ReadProperty(PermittedVariableDataTypeProperty)).DbType = System.Data.DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}

		/// <summary>
		/// Updates in the database all changes made to the VariableSetExpressionMap object.
		/// </summary>
		protected override void DataPortal_Update()
		{
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The update sends exactly the same three values as the insert. No other key or
                // original value is passed, so the procedure has only these to find the row.
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateVariableSetExpressionMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@SetExpressionTypeId", ReadProperty(SetExpressionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@VariableQuestionTypeId", ReadProperty(VariableQuestionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@PermittedVariableDataType", ReadProperty(PermittedVariableDataTypeProperty)).DbType = System.Data.DbType.Byte;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
		}

		#endregion
	}
}
