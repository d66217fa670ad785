/*
 * Saves a CSLA editable child list in three passes: deleted children are removed one call at a
 * time, new children are handed together to an overridable bulk insert, and the remaining dirty
 * children are updated one at a time. The SQL variant does that bulk insert with SqlBulkCopy. It
 * asks the derived list for a destination table name and an empty DataTable schema, has each new
 * child fill one row, and applies optional column mappings. Derived lists must override the table
 * name and schema methods, which otherwise throw NotSupportedException.
 */
namespace Alvovio.AM.Business
{
    using System;
    using System.Collections.Generic;

    using Csla;
    using Csla.Core;
    using System.Data.SqlClient;
    using System.Data;
    using Alvovio.AM.Business.Interfaces;
    using Csla.Data;
    using Alvovio.Logging;

    /// <summary>
    /// This is the base class for bulk load. This simplifies the bulk insert of children.
    /// Derived classes do the field by field mapping between source and destination.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="C"></typeparam>
    [Serializable]
    public abstract class BusinessListBaseBulkLoad<T, C> : BusinessListBase<T, C>
        where T : BusinessListBaseBulkLoad<T, C>
       
        where C : IEditableBusinessObject
    {
        /// <summary>
        /// Derived classes will override and implement the mapping field by field.
        /// </summary>
        protected virtual void BulkLoadChildren(List<C> insertList)
        {

        }

        /// <summary>
        /// Saves the children: the removed ones are deleted one by one, the new ones are inserted
        /// together by BulkLoadChildren, and the changed ones are updated one by one.
        /// </summary>
        protected void Child_BulkUpdate()
        {
            // Deletions run first, and the deleted list is cleared so they are not sent again on a
            // later save.
            foreach (C child in DeletedList)
                DataPortal.UpdateChild(child);
            DeletedList.Clear();

            List<C> insertList = new List<C>();
            foreach (C child in this)
                if (child.IsNew)
                    insertList.Add(child);
            // All new children go through one bulk call rather than a call per child.
            BulkLoadChildren(insertList);
            // Marking the inserted children old keeps them from being treated as new on the next
            // save.
            foreach (C child in insertList)
                MarkChildOld(child);

            // Only children that are still dirty at this point get a single-row update.
            foreach (C child in this)
                if (child.IsDirty)
                    DataPortal.UpdateChild(child);
        }
    }

    [Serializable]
    public abstract class SqlBulkLoadBusinessListBase<T, C> : BusinessListBaseBulkLoad<T, C>, ISqlBulkUpdate
      where T : SqlBulkLoadBusinessListBase<T, C>, ISqlBulkUpdate
        
      where C : IEditableBusinessObject, ISqlBulkUpdateChild

    {
        protected override void BulkLoadChildren(List<C> insertList)
        {
            try
            {

                // The destination table name is requested even when there is nothing to insert, so
                // it must be overridden.
                using (SqlBulkCopy sqlBulkCopy =
          new SqlBulkCopy(SQLHelper.GetConnectionString()))
                {
                sqlBulkCopy.DestinationTableName =
                   this.GetDestinationTableName();


                // Returns null for an empty insert list, which leads to the warning branch instead
                // of a write.
                DataTable dt = this.GetDataTable(insertList);

                // Each pair maps a source column (key) to a destination column (value). With no
                // mappings, SqlBulkCopy matches columns by position, so the schema's column order
                // must match the table.
                Dictionary<string, string> excludeColumnList = this.GetColumnMappingList();
                if (excludeColumnList != null)
                {
                    foreach (KeyValuePair<string, string> item in excludeColumnList)
                    {
                        sqlBulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping(item.Key, item.Value));
                    }
                }

                if (dt != null)
                {
                    sqlBulkCopy.WriteToServer(dt);
                }
                else
                {
                    Logger.Instance.Warning("Datatable for bulk insert is null");
                }
                Logger.Instance.Verbose("Successfully bulk inserted the asset hierarchy in SQL ");
                }

            }
            catch (Exception e)
            {
                Logger.Instance.Error("Error while SQL Bulk insert : {0}", e.ToString());
                // The error is rethrown after logging, so the save fails for the caller.
                throw;
            }

        }

        public virtual string GetDestinationTableName()
        {
            throw new NotSupportedException();
        }

        public virtual DataTable GetDataTableSchema()
        {
            throw new NotSupportedException();
        }

        public virtual DataTable GetDataTable<TChild>(List<TChild> childList)
            where TChild : ISqlBulkUpdateChild
        {
            if (childList == null)
                return null;
            if (childList.Count == 0)
                return null;

            DataTable table = this.GetDataTableSchema();

            // Three new children give a table of three rows, in list order.
            foreach (TChild item in childList)
            {
                ISqlBulkUpdateChild child = (ISqlBulkUpdateChild)item;
                // GetChildRow only builds the row from the schema, so it is added to the table
                // here.
                DataRow row = child.GetChildRow(table);
                table.Rows.Add(row);
            }

            return table;
        }

        public virtual Dictionary<string, string> GetColumnMappingList()
        {
            return null;
        }
    }
}
