using System;
using Csla;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Csla.Data;

namespace Alvovio.AM.Business
{
	#region HomePageFileList

	/// <summary>
	/// HomePageFile (editable list).<br/>
	/// This is a generated <see cref="HomePageFileList"/> business object.
	/// This class is a root collection.
	/// </summary>
	/// <remarks>
	/// The items of the collection are <see cref="HomePageFile"/> objects.
	/// </remarks>
	[Serializable]
	public partial class HomePageFileList : BusinessListBase<HomePageFileList, HomePageFile>
	{
		#region Business Methods
        /// <summary>
        /// Removes only the first item with a matching id; an unknown id leaves the list unchanged.
        /// </summary>
        public void Remove(Guid id)
        {
            foreach (HomePageFile homePageFile in this)
            {
                if (homePageFile.Id == id)
                {
                    Remove(homePageFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether a <see cref="HomePageFile"/> item is in the collection.
        /// </summary>
        public bool Contains(Guid id)
        {
            // Checks only the items currently in the list; removed items are checked by
            // ContainsDeleted.
            foreach (HomePageFile homePageFile in this)
            {
                if (homePageFile.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Determines whether a <see cref="HomePageFile"/> item is in the collection's DeletedList.
        /// </summary>
        public bool ContainsDeleted(Guid id)
        {
            foreach (HomePageFile homePageFile in DeletedList)
            {
                if (homePageFile.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

		#region Factory Methods

		/// <summary>
		/// Factory method for creating a new <see cref="HomePageFileList"/> collection.
		/// </summary>
		/// <returns>A reference to the created <see cref="HomePageFileList"/> collection.</returns>
		public static HomePageFileList NewHomePageFileList()
		{
		    return DataPortal.Create<HomePageFileList>();
		}
		
		/// <summary>
		/// Factory method for fetching a <see cref="HomePageFileList"/> collection.
		/// </summary>
		/// <returns>A reference to the fetched business object.</returns>
		public static HomePageFileList GetHomePageFileList()
		{
			return DataPortal.Fetch<HomePageFileList>();
		}

        /// <summary>
        /// Loads only the files whose ids appear in the list. The ids travel to the procedure as
        /// one XML string.
        /// </summary>
        public static HomePageFileList GetHomePageFileList(List<System.Guid> homePageFileIdList)
        {
            return DataPortal.Fetch<HomePageFileList>(homePageFileIdList);
        }

		private HomePageFileList()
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

		protected void DataPortal_Fetch()
		{
			{
				using (SqlConnectionManager cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
				{
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetHomePageFileList", cnMgr.Connection))
					{
						cmd.CommandType = CommandType.StoredProcedure;

						DataPortalHookArgs args = new DataPortalHookArgs(cmd);
						LoadCollection(cmd);
					}
				}
			}
		}

        protected void DataPortal_Fetch(List<System.Guid> homePageFileIdList)
        {
            // The id list is turned into XML before the connection is opened, so the procedure
            // receives a single string parameter whatever the number of ids.
            string homePageFileIdXml = Utils.Helper.GenerateXMLOfIDList(homePageFileIdList);
            
            {
                using (SqlConnectionManager cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetHomePageFileListForFileIds", cnMgr.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@HomePageFileIdList", homePageFileIdXml).DbType = DbType.String;
                        var args = new DataPortalHookArgs(cmd);
                        LoadCollection(cmd);
                    }
                }
            }
        }

		private void LoadCollection(SqlCommand cmd)
		{
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
		}

		/// <summary>
		/// List change events stay off while rows are added and are restored once the reader is
		/// used up.
		/// </summary>
		private void Fetch(SafeDataReader dr)
		{
		    bool oldRLCE = RaiseListChangedEvents;
		    RaiseListChangedEvents = false;

			// load all child objects
			while (dr.Read())
			{
				this.Add(HomePageFile.GetHomePageFile(dr));
			}
		    RaiseListChangedEvents = oldRLCE;
		}

		/// <summary>
		/// Holds one connection manager open around Child_Update, so every child insert, update and
		/// delete can reuse the same connection.
		/// </summary>
		protected override void DataPortal_Update()
		{
			using (new SqlConnectionManager(SQLHelper.GetConnectionString()))
				Child_Update();
		}
		#endregion
	}
	#endregion
}
