/*
 * Manages a list of Reference children: loading all of them or those for one id, copying them
 * under a new id, importing them from XML, and saving or bulk-deleting them. Both fetch paths run
 * a stored procedure and pass the reader through LoadCollection and Fetch, which builds each item
 * with Reference.GetReference. Changes reach the database when the list is saved:
 * DataPortal_Update hands each new, changed or removed child to that child's own insert, update or
 * delete method. DeleteReferences works outside this path and removes the stored rows for a parent
 * id in a single call.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;
using System.Collections.Generic;
using Alvovio.AM.Util;
using System.Xml.Linq;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ReferenceList (editable child list).
    /// </summary>
    /// <remarks>
    /// The items of the collection are <see cref="Reference"/> objects.
    /// </remarks>
    [Serializable]
    public partial class ReferenceList : BusinessListBase<ReferenceList, Reference>
    {
        #region Methods

        /// <summary>
        /// Removes only the first item, and does nothing on an empty list; the break stops
        /// enumeration right after the modification.
        /// </summary>
        public void Remove()
        {
            foreach (var item in this)
            {
                    Remove(item);
                    break;
            }
        }

        /// <summary>
        /// Returns true when the list holds any item.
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
        /// Returns true when removed items are still waiting in DeletedList for the next save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Factory Methods

        public static ReferenceList NewReferenceList()
        {
            return DataPortal.Create<ReferenceList>();
        }

        public static ReferenceList GetReferenceList()
        {
            return DataPortal.Fetch<ReferenceList>();
        } 
        #endregion

        #region Constructor

        private ReferenceList()
        {
            bool oldState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldState;
        }
        #endregion

        #region Data Access

        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetReferenceList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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
            // Change events are off while rows are added and are restored afterwards; an empty
            // result set leaves the list empty.
            bool oldState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(Reference.GetReference(dr));
            }
            RaiseListChangedEvents = oldState;
        }

        /// <summary>
        /// BusinessListBase.Child_Update processes removed items before the remaining ones; each
        /// child repeats this authorization check.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion

        /// <summary>
        /// Passes the id to the data portal, which selects the DataPortal_Fetch overload that takes
        /// a string.
        /// </summary>
        public static ReferenceList GetReferenceList(string Id)
        {
            return DataPortal.Fetch<ReferenceList>(Id);
        }

        protected void DataPortal_Fetch(string Id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetReferenceListForId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", Id).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        #region Clone

        /// <summary>
        /// Returns a new list holding one new Reference for each item, in the same order. A null or
        /// empty newId keeps each item's own Id; any other value replaces every Id. For example,
        /// two items with Id "A" copied with newId "B" give two new items with Id "B". The copies
        /// are new objects, so saving the returned list inserts them.
        /// </summary>
        public ReferenceList Copy(string newId)
        {
          ReferenceList list = NewReferenceList();
          foreach (Reference item in this)
          {
            Reference newItem = list.AddNew();
            newItem.Id = string.IsNullOrEmpty(newId) ? item.Id : newId;
            newItem.Value = item.Value;
            newItem.HRef = item.HRef;
            newItem.Lang = item.Lang;
          }
          return list;
        }

        #endregion

        /// <summary>
        /// Reads reference elements from a references wrapper under parentElement, or directly
        /// under parentElement when there is no wrapper. Each element becomes a new item with Id
        /// set to parentId and Value set to the element's text. The xml:lang and href attributes
        /// are copied only when present.
        /// </summary>
        public void Import(ImportParameter importData, XElement parentElement, string parentId) 
        {
          XElement references = importData.XMLDocumentHelper.GetElement(parentElement, "references");
          IEnumerable<XElement> elements;
          if (references == null) 
            elements = importData.XMLDocumentHelper.GetElements(parentElement, "reference");
          else 
            elements = importData.XMLDocumentHelper.GetElements(references, "reference");
          foreach (var element in elements)
          {
            Reference reference = AddNew();
            reference.Id = parentId;
            reference.Value = element.Value;
            // The attribute is looked up in the XML namespace, so only xml:lang is read and a
            // plain lang attribute is ignored.
            var lang = element.Attribute(XNamespace.Xml + "lang") as XAttribute;
            if (lang != null)
              reference.Lang = lang.Value;

            var hRef = element.Attribute("href") as XAttribute;
            if (hRef != null)
              reference.HRef = hRef.Value;
          }
          // Save sends the whole list, so items that were already present and are dirty or removed
          // are written together with the imported ones.
          Save();
        }

        /// <summary>
        /// Runs one stored procedure for the parent id directly against the database. The items and
        /// DeletedList in memory are left unchanged, so the list can still hold entries whose rows
        /// are gone.
        /// </summary>
        internal void DeleteReferences(string parentId)
        {
          using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
          {
            using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteReferences", ctx.Connection))
            {
              cmd.CommandType = CommandType.StoredProcedure;
              cmd.Parameters.AddWithValue("@Id", parentId).DbType = DbType.String;
              cmd.ExecuteNonQuery();
            }
          }
        }
    }
}
