/*
 * Loads the priority rows from the RAM.GetPriorityList stored procedure into a read-only CSLA list
 * of Priority items, each built from one reader row. GetPriorityList goes through the data portal
 * to DataPortal_Fetch, which runs the procedure and hands the reader to Fetch; once loaded, the
 * list refuses additions, edits and removals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
  /// <summary>
  /// List of priorities.
  /// </summary>
  [Serializable()]
  public class PriorityList : ReadOnlyListBase<PriorityList, Priority>
  {
      /// <summary>
      /// Linear scan by Id that stops at the first match; it returns false for an empty list.
      /// </summary>
      public bool Contains(byte id)
      {
          foreach (var priority in this)
          {
              if (priority.Id == id)
              {
                  return true;
              }
          }
          return false;
      }

      #region Factory Methods
      /// <summary>
      /// Loads a PriorityList collection from the database.
      /// </summary>
      public static PriorityList GetPriorityList()
      {
        return DataPortal.Fetch<PriorityList>();
      }

      /// <summary>
      /// List-changed events are paused while the Allow flags are set, then restored to their
      /// earlier setting.
      /// </summary>
      private PriorityList()
      {
        // prevent direct creation
        var rlce = RaiseListChangedEvents;
        RaiseListChangedEvents = false;
        AllowNew = false;
        AllowEdit = false;
        AllowRemove = false;
        RaiseListChangedEvents = rlce;
      }

      /// <summary>
      /// Loads a PriorityList collection from the database.
      /// </summary>
      protected void DataPortal_Fetch()
      {
          using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
          {
              using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetPriorityList", ctx.Connection))
              {
                  cmd.CommandType = CommandType.StoredProcedure;
                  var args = new DataPortalHookArgs(cmd);
                  LoadCollection(cmd);
              }
          }
      }

      private void LoadCollection(SqlCommand cmd)
      {
          using (var dr = new SafeDataReader(cmd.ExecuteReader()))
          {
              Fetch(dr);
          }
      }
      /// <summary>
      /// Loads all PriorityList collection items from the given SafeDataReader.
      /// </summary>
      /// <param name="dr">The SafeDataReader to use.</param>
      private void Fetch(SafeDataReader dr)
      {
          // IsReadOnly is lifted only for the load because a read-only list rejects Add, then set
          // back so callers get a locked list. List-changed events are muted so the bulk load
          // raises none.
          IsReadOnly = false;
          var rlce = RaiseListChangedEvents;
          RaiseListChangedEvents = false;
          while (dr.Read())
          {
              Add(Priority.GetPriority(dr));
          }
          RaiseListChangedEvents = rlce;
          IsReadOnly = true;
      }
      #endregion
  }
}
