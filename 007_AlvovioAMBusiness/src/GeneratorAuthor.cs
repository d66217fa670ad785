/*
 * GeneratorAuthor is one child row linking a generator Id to an author Id. Instances come only
 * from a data reader through GetGeneratorAuthor, which loads them as existing and unchanged. When
 * the owning collection saves, the child data portal calls the insert, update or delete hook. Each
 * hook checks for an admin or power user, then passes both Ids to its stored procedure.
 */
using System;
using Csla;
using System.Data;
using System.Data.SqlClient;
using Csla.Data;
using System.Diagnostics.CodeAnalysis;
using Alvovio.AM.Util;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Serializable so the data portal can move it together with its parent collection.
    /// </summary>
    [Serializable()]
    public class GeneratorAuthor : BusinessBase<GeneratorAuthor>
    {
        #region Business Methods

        public static readonly PropertyInfo<Guid> GeneratorIdProperty = RegisterProperty<Guid>(p => p.GeneratorId, "Generator Id");
        public Guid GeneratorId
        {
            get { return GetProperty(GeneratorIdProperty); }
            set { SetProperty(GeneratorIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> AuthorIdProperty = RegisterProperty<Guid>(p => p.AuthorId, "Author Id");
        public Guid AuthorId
        {
            get { return GetProperty(AuthorIdProperty); }
            set { SetProperty(AuthorIdProperty, value); }
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds an item from the reader's current row. It is marked old so that a save issues an
        /// update or delete, not an insert.
        /// </summary>
        internal static GeneratorAuthor GetGeneratorAuthor(SafeDataReader dr)
        {
            GeneratorAuthor item = new GeneratorAuthor();
            item.MarkAsChild();
            item.Fetch(dr);
            item.MarkOld();
            item.BusinessRules.CheckRules();
            return item;
        }

        /// <summary>
        /// Marked as a child in the constructor as well, so every instance can only be saved
        /// through its parent.
        /// </summary>
        private GeneratorAuthor()
        { 
            MarkAsChild();
        }

        #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(GeneratorIdProperty, dr.GetGuid("GeneratorId"));
            LoadProperty(AuthorIdProperty, dr.GetGuid("AuthorId"));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Adds the link row with both Ids through RAM.AddGeneratorAuthor, after the authorization
        /// check.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Objects are user created")]
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddGeneratorAuthor", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GeneratorId", ReadProperty(GeneratorIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AuthorId", ReadProperty(AuthorIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The only columns are the two Ids, and both go to RAM.UpdateGeneratorAuthor as they
        /// stand.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Objects are user created")]
        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateGeneratorAuthor", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GeneratorId", ReadProperty(GeneratorIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AuthorId", ReadProperty(AuthorIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs when the parent collection saves after this item was removed from it.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Objects are user created")]
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The procedure receives both Ids of the row being removed.
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteGeneratorAuthor", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@GeneratorId", ReadProperty(GeneratorIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AuthorId", ReadProperty(AuthorIdProperty)).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
