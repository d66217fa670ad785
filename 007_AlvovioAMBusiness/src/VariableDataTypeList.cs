using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// Root list of data types; the constructor allows add, edit and remove, and Remove(id) moves a
	/// saved item to DeletedList for deletion on save.
	/// </summary>
	[Serializable()]
	public class VariableDataTypeList : BusinessListBase<VariableDataTypeList, VariableDataType>
	{
		#region Find Methods

		/// <summary>
		/// Removes a VariableDataType item from the collection.
		/// </summary>
		public void Remove(Byte id)
		{
			// Removes only the first item with the id and stops at once, since changing the list
			// would break the enumeration.
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					Remove(item);
					break;
				}
			}
		}

		/// <summary>
		/// Determines whether a VariableDataType item is in the collection.
		/// </summary>
		public bool Contains(Byte id)
		{
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether a VariableDataType item is in the collection's DeletedList.
		/// </summary>
		public bool ContainsDeleted(Byte id)
		{
			// Items removed after being saved wait here until the next save, which deletes them.
			foreach (VariableDataType item in DeletedList)
			{
				if (item.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Creates a new collection of <see cref="VariableDataTypeList" />.
		/// </summary>
		/// <returns>A reference to the created <see cref="VariableDataTypeList" />.</returns>
		public static VariableDataTypeList NewVariableDataTypeList()
		{
			return DataPortal.Create<VariableDataTypeList>();
		}

		/// <summary>
		/// Gets the collection of <see cref="VariableDataTypeList" />.
		/// </summary>
		/// <returns>A reference to the fetched <see cref="VariableDataTypeList" />.</returns>
		public static VariableDataTypeList GetVariableDataTypeList()
		{
			return DataPortal.Fetch<VariableDataTypeList>();
		}

		#endregion

		#region Constructor
		
		/// <summary>
		/// Creates a new <see cref="VariableDataTypeList" /> object.
		/// </summary>
		private VariableDataTypeList() 
		{
			// Setting the Allow flags with events off keeps bound controls from refreshing during
			// construction; the old value is restored rather than forced on.
			bool oldRLCE = RaiseListChangedEvents;
	        RaiseListChangedEvents = false;
	        AllowNew = true;
	        AllowEdit = true;
	        AllowRemove = true;
			RaiseListChangedEvents = oldRLCE;
		}
		
		#endregion

		#region Data Access

		/// <summary>
		/// Loads a <see cref="VariableDataTypeList" /> collection from the database.
		/// </summary>
		protected void DataPortal_Fetch()
		{
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetVariableDataTypeList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
		}

		private void LoadCollection(SqlCommand cmd)
		{
			using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
			{
				Fetch(dr);
			}
		}

		private void Fetch(SafeDataReader dr)
		{
			// Value properties
			bool oldRLCE = RaiseListChangedEvents;
	        // Events are off for the bulk load so a bound grid isn't refreshed once per row; they
	        // are restored after the loop.
	        RaiseListChangedEvents = false;
	        while (dr.Read())
			{
				Add(VariableDataType.GetVariableDataType(dr));
			}
	        RaiseListChangedEvents = oldRLCE;
		}

		/// <summary>
		/// Updates in the database all changes made to the <see cref="VariableDataTypeList" />.
		/// </summary>
		protected override void DataPortal_Update()
		{
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update saves each dirty child and each deleted one; every child checks the
                // caller's role itself.
                Child_Update();
            }
		}


		#endregion
	}
}
