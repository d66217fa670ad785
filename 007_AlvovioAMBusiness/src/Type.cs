/*
 * Holds one read-only lookup row, a byte Id and its TypeName, built only through GetType from the
 * current SafeDataReader row. The private constructor and private setters leave no other way to
 * create or change one inside the class's callers.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;


namespace Alvovio.AM.Business
{
	[Serializable()]
	public class Type : ReadOnlyBase<Type>
	{
		#region Business Properties
		public byte Id { get; private set; }
		public string TypeName { get; private set; }
		#endregion

		#region Factory Methods
		internal static Type GetType(SafeDataReader dr)
		{
			Type item = new Type();
			item.Fetch(dr);
			return item;
		}
		#endregion

		#region Constructor

		private Type()
		{  /* require use of factory method */   }

		#endregion

		#region Data Access
		private void Fetch(SafeDataReader dr)
		{
		  Id = dr.GetByte("Id");
			TypeName = dr.GetString("TypeName");
			DataPortalHookArgs args = new DataPortalHookArgs(dr);

		}
		#endregion
	}
}
