/*
 * Holds a CSLA editable root list of GeneratorAuthor children, loaded through stored procedures
 * either for every mapping or for one generator. The factory methods go through DataPortal, which
 * calls the matching DataPortal_Fetch overload. Each overload builds a command, then
 * LoadCollection opens a reader and Fetch adds one child per row. AddGeneratorAuthorRef adds a
 * child only when no item already has the same generator and author pair. DataPortal_Update checks
 * rights before saving the children inside one connection manager scope.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    #region GeneratorAuthorMap

    /// <summary>
    /// Generator-Author-Mapping (read only list).<br/>
    /// This is a generated <see cref="GeneratorAuthorMap"/> business object.
    /// This class is a root collection.
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="GeneratorAuthor"/> objects.
    /// </remarks>
    [Serializable]
    public partial class GeneratorAuthorMap : BusinessListBase<GeneratorAuthorMap, GeneratorAuthor>
    {
        /// <summary>
        /// Removes only the first item in enumeration order. The break stops the loop right after
        /// the list is modified, so the enumerator is not advanced over a changed list. An empty
        /// list is left unchanged.
        /// </summary>
        public void Remove()
        {
            foreach (GeneratorAuthor generatorAuthor in this)
            {
                Remove(generatorAuthor);
                break;
            }
        }

        /// <summary>
        /// Determines whether a <see cref="GeneratorAuthor"/> item is in the collection.
        /// </summary>
        public bool Contains()
        {
            // Returns true as soon as the loop sees any item, so the result only tells whether the
            // list is non-empty.
            foreach (GeneratorAuthor generatorAuthor in this)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Determines whether a <see cref="GeneratorAuthor"/> item is in the collection's DeletedList.
        /// </summary>
        public bool ContainsDeleted()
        {
            // Same test as Contains, applied to items removed since the last save.
            foreach (GeneratorAuthor generatorAuthor in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods

        /// <summary>
        /// Factory method for creating a new <see cref="GeneratorAuthorMap"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="GeneratorAuthorMap"/> collection.</returns>
        public static GeneratorAuthorMap NewGeneratorAuthorMap()
        {
            return DataPortal.Create<GeneratorAuthorMap>();
        }
        
        /// <summary>
        /// Factory method for fetching a <see cref="GeneratorAuthorMap"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched business object.</returns>
        public static GeneratorAuthorMap GetGeneratorAuthorMap()
        {
            return DataPortal.Fetch<GeneratorAuthorMap>();
        }


        /// <summary>
        /// List-changed events are switched off while the Allow flags are set, then restored to
        /// their earlier value rather than forced on.
        /// </summary>
        private GeneratorAuthorMap()
        {
            bool oldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldRLCE;
        }
        #endregion Factory Methods

        protected void DataPortal_Fetch()
        {
            {
                using (SqlConnectionManager cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetGeneratorAuthorMap", cnMgr.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadCollection(cmd);
                    }
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            // The using block disposes the reader once Fetch returns or throws.
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        private void Fetch(SafeDataReader dr)
        {
            // Suppressing events during the bulk load keeps bound UI from getting one ListChanged
            // notification per row; the earlier setting is put back afterwards.
            bool oldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            // load all child objects
            while (dr.Read())
            {
                // Each row becomes one child. Zero rows leave the list empty.
                this.Add(GeneratorAuthor.GetGeneratorAuthor(dr));
            }
            RaiseListChangedEvents = oldRLCE;
        }

        protected override void DataPortal_Update()
        {
            // The rights check runs before any connection is opened, so a refused caller never
            // reaches the database.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            // The outer manager keeps the connection open while Child_Update saves each child. Any
            // child manager opened with the same connection string reuses it.
            using (new SqlConnectionManager(SQLHelper.GetConnectionString()))
                Child_Update();
        }


        #region Business Methods



        /// <summary>
        /// The Guid criteria makes the data portal call the DataPortal_Fetch(Guid) overload.
        /// </summary>
        public static GeneratorAuthorMap GetGeneratorAuthorMap(Guid generatorId)
        {
            return DataPortal.Fetch<GeneratorAuthorMap>(generatorId);
        }

        internal void AddGeneratorAuthorRef(Guid generatorId, Guid authorId)
        {
            // A linear scan over the loaded items. With (G1, A1) present, adding (G1, A1) logs and
            // returns, while (G1, A2) falls through and is added.
            foreach (GeneratorAuthor generatorAuthor in this.Items)
                if (generatorAuthor.GeneratorId == generatorId
                    && generatorAuthor.AuthorId == authorId)
                {
                    Logger.Instance.Write(LogMessageLevels.Verbose, "Generator-Author ref exists. for generator Id '{0}' & author id '{1}'", generatorId.ToString(), authorId.ToString());
                    return;
                }
            Logger.Instance.Write(LogMessageLevels.Info, "Generator-Author ref NOT exists. for generator Id '{0}' & author id '{1}'. Adding it.", generatorId.ToString(), authorId.ToString());

            // The new child is marked new and is only written to the database on the next save of
            // this list.
            var generatorAuthorChild = this.AddNew();
            generatorAuthorChild.GeneratorId = generatorId;
            generatorAuthorChild.AuthorId = authorId;
        }



        #endregion



        #region Data Portal

        protected void DataPortal_Fetch(Guid generatorId)
        {
            {
                using (SqlConnectionManager cnMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetGeneratorAuthorMapForGeneratorId", cnMgr.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Limits the rows returned by the procedure to the given generator.
                        cmd.Parameters.AddWithValue("@GeneratorId", generatorId);

                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadCollection(cmd);
                    }
                }
            }
        }

        #endregion
    }
    #endregion
}
