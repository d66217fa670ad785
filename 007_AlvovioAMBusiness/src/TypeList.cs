using System;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data.SqlClient;


namespace Alvovio.AM.Business
{
	/// <summary>
	/// Read-only lookup list; items can be added only inside Fetch, which lifts IsReadOnly while
	/// loading.
	/// </summary>
	[Serializable()]
	public class TypeList : ReadOnlyListBase<TypeList, Type>
	{
	#region Find
	/// <summary>
	/// Determines whether a <see cref="Type"/> item is in the collection.
	/// </summary>
	/// <param name="id">The Id of the item to search for.</param>
	/// <returns><c>true</c> if the Type is a collection item; otherwise, <c>false</c>.</returns>
    public bool Contains(byte id)
    {
      foreach (Type type in this)
        if (type.Id == id)
          return true;
      return false;
    }
      #endregion

		#region Factory Methods
		/// <summary>
		/// Factory method. Loads a <see cref="TypeList"/> collection.
		/// </summary>
		/// <returns>A reference to the fetched <see cref="TypeList"/> collection.</returns>
		public static TypeList GetTypeList()
		{
			return DataPortal.Fetch<TypeList>();
		}
		#endregion

		#region Constructor

		private TypeList()
		{
			  // Internal constructor prevents direct creation.
			bool oldValue = RaiseListChangedEvents;
			RaiseListChangedEvents = false;
			  AllowNew = false;
			  AllowEdit = false;
			  AllowRemove = false;
			  RaiseListChangedEvents = oldValue;        // restore RaiseListChangedEvents after processing
		}

		#endregion

		#region Data Access
		/// <summary>
		/// Loads all <see cref="TypeList"/> collection items.
		/// </summary>
		protected void DataPortal_Fetch()
		{
			using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.GetTypeList", connectionManager.Connection))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					DataPortalHookArgs args = new DataPortalHookArgs(cmd);

					LoadCollection(cmd);

			
			}
		}
	}

	/// <summary>
	/// The reader is disposed once Fetch returns, which closes it before the connection manager is
	/// released.
	/// </summary>
	private void LoadCollection(SqlCommand cmd) {
		using (var dr = new SafeDataReader(cmd.ExecuteReader()))
			Fetch(dr);
	}

	/// <summary>
	/// IsReadOnly is lifted only for the load and set back to true afterwards; if a row fails to
	/// read, the exception leaves the list writable and events suppressed.
	/// </summary>
	private void Fetch(SafeDataReader dr)
	{
	  // load the parent list from teh db
				IsReadOnly = false;
	  bool oldValue = RaiseListChangedEvents;
	  RaiseListChangedEvents = false;
	  while (dr.Read())
		Add(Type.GetType(dr));
	  RaiseListChangedEvents = oldValue;
				IsReadOnly = true;
	}
		#endregion
	}
}
