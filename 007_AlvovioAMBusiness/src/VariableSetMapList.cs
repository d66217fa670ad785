using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Business;

namespace Alvovio.AM.Business
{
	/// <summary>
	/// The Find methods take no key: Remove drops the first item and Contains reports whether any
	/// item exists.
	/// </summary>
	[Serializable()]
	public class VariableSetMapList : BusinessListBase<VariableSetMapList, VariableSetMap>
	{
		#region Find Methods

		/// <summary>
		/// Removes a VariableSetMap item from the collection.
		/// </summary>
		public void Remove()
		{
			foreach (var item in this)
			{
				{
					// Only the first item is removed; a call on an empty list does nothing.
					Remove(item);
					break;
				}
			}
		}

		/// <summary>
		/// Determines whether a VariableSetMap item is in the collection.
		/// </summary>
		public bool Contains()
		{
			foreach (var item in this)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether a VariableSetMap item is in the collection's DeletedList.
		/// </summary>
		public bool ContainsDeleted()
		{
			// True when any saved item is waiting to be deleted on the next save.
			foreach (VariableSetMap item in DeletedList)
			{
				return true;
			}
			return false;
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Creates a new collection of <see cref="VariableSetMapList" />.
		/// </summary>
		/// <returns>A reference to the created <see cref="VariableSetMapList" />.</returns>
		public static VariableSetMapList NewVariableSetMapList()
		{
			return DataPortal.Create<VariableSetMapList>();
		}

		/// <summary>
		/// Gets the collection of <see cref="VariableSetMapList" />.
		/// </summary>
		/// <returns>A reference to the fetched <see cref="VariableSetMapList" />.</returns>
		public static VariableSetMapList GetVariableSetMapList()
		{
			return DataPortal.Fetch<VariableSetMapList>();
		}

		#endregion

		#region Constructor
		
		/// <summary>
		/// Creates a new <see cref="VariableSetMapList" /> object.
		/// </summary>
		private VariableSetMapList() 
		{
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
		/// Loads a <see cref="VariableSetMapList" /> collection from the database.
		/// </summary>
		protected void DataPortal_Fetch()
		{
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetVariableSetMapList", ctx.Connection))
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
	        RaiseListChangedEvents = false;
	        // Each row becomes a child already marked old, so reloading doesn't make the list
	        // dirty.
	        while (dr.Read())
			{
				Add(VariableSetMap.GetVariableSetMap(dr));
			}
	        RaiseListChangedEvents = oldRLCE;
		}

		/// <summary>
		/// Updates in the database all changes made to the <see cref="VariableSetMapList" />.
		/// </summary>
		protected override void DataPortal_Update()
		{
			// The list checks the role once here and each child checks it again as it saves.
			ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
		}

		#endregion
	}
}
