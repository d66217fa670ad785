/*
 * Loads, edits and saves the list of detail entries kept for users, using the CSLA data portal
 * with SQL Server stored procedures. The static factories call DataPortal.Create or Fetch, and the
 * fetch overload chosen by the argument runs a procedure through LoadCollection and Fetch, which
 * turn each row into a UserDetail. An import path adds entries from XML child elements of a parent
 * element and then saves the list. The Remove and Contains helpers take no key: they act on
 * whichever item comes first.
 */
using System;
using System.Collections.Generic;
using Csla;
using System.Data.SqlClient;
using Csla.Data;
using System.Xml.Linq;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class UserDetailList : BusinessListBase<UserDetailList, UserDetail>
    {
        /// <summary>
        /// Removes only the first item, if there is one; an empty list is left unchanged. The break
        /// stops the loop as soon as the list has changed.
        /// </summary>
        public void Remove()
        {
            UserDetail item;

            foreach (var unit in this)
            {
                item = unit;
                this.Remove(item);
                break;
            }
        }

        /// <summary>
        /// Returns true as soon as the list has at least one item, whatever it holds.
        /// </summary>
        public bool Contains()
        {
            foreach (var unit in this)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether any item is waiting in DeletedList, the items removed but not yet
        /// deleted by a save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }

            return false;
        }

        public static UserDetailList NewUserDetailList()
        {
            return DataPortal.Create<UserDetailList>();
        }

        public static UserDetailList GetUserDetailList()
        {
            return DataPortal.Fetch<UserDetailList>();
        }

        /// <summary>
        /// List-changed events are turned off while the Allow flags are set and then restored to
        /// their earlier value.
        /// </summary>
        private UserDetailList()
        {
            // Prevent direct creation
            bool oldValue = this.RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = oldValue;
        }

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetUserDetailList", sqlConnection.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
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
        /// Each row read becomes one UserDetail via GetUserDetail. Change events are off during the
        /// bulk add and restored afterwards.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = this.RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
            {
                this.Add(UserDetail.GetUserDetail(dr));
            }
          
            RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// Child_Update runs inside the using block, so the connection manager is alive for the
        /// whole child update and is disposed after it.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (SqlConnectionManager sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        public static UserDetailList GetUserDetailListForUser(Guid userId)
        {
            return DataPortal.Fetch<UserDetailList>(userId);
        }

        protected void DataPortal_Fetch(Guid userId)
        {
            using (SqlConnectionManager sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetUserDetailListForUser", sqlConnection.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // The id is sent typed as a Guid to the procedure's @userId parameter.
                    cmd.Parameters.AddWithValue("@userId", userId).DbType = System.Data.DbType.Guid;
                    
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The three element names are imported in a fixed order into this one list, and a single
        /// Save then persists them all.
        /// </summary>
        public void ImportAuthorDetails(ImportParameter importParameter, XElement parentElement, Guid userId)
        {
            Import("organization", importParameter, parentElement, userId);
            Import("position", importParameter, parentElement, userId);
            Import("email", importParameter, parentElement, userId);
            Save();
        }

        /// <summary>
        /// For each matching element, a new entry is added with its Id set to userId. Detail holds
        /// the element's text and Type holds its local name. For example, a position element with
        /// the text Editor gives Detail "Editor" and Type "position". Several entries for the same
        /// user therefore share one Id.
        /// </summary>
        public void Import(string elementName, ImportParameter importParameter, XElement parentElement, Guid userId)
        {
            IEnumerable<XElement> organizations = importParameter.XMLDocumentHelper.GetElements(parentElement, elementName);

            foreach (XElement organization in organizations)
            {
                UserDetail userDetail = AddNew();
                userDetail.Id = userId;
                userDetail.Detail = organization.Value;
                userDetail.Type = organization.Name.LocalName;
            }
        }
    }
}
