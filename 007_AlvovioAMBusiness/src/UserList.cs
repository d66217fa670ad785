/*
 * Loads, looks up, adds and imports users held in a CSLA business list backed by SQL Server stored
 * procedures. Lists are fetched either without arguments or by a UserListCriteria object, which
 * carries the procedure name and a typed parameter. The data portal picks the fetch overload from
 * the argument type. Saving goes through DataPortal_Update, which checks authorization first.
 * ImportAuthor builds a separate new list from XML author elements, saves it together with
 * generator-author links, and then imports each author's details into a UserDetailList.
 */
using System;
using System.Collections.Generic;
using Csla;
using System.Data.SqlClient;
using Csla.Data;
using Alvovio.Logging;
using System.Xml.Linq;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class UserList : BusinessListBase<UserList, User>
    {
        /// <summary>
        /// Removes only the first user whose Id equals id. The break ends the loop right after the
        /// list changes. If no user matches, nothing happens.
        /// </summary>
        public void Remove(Guid id)
        {
            User item;

            foreach (var unit in this)
            {
                item = unit;

                if (item.Id.Equals(id))
                {
                    this.Remove(item);
                    break;
                }
            }
        }

        public bool Contains(Guid id)
        {
            foreach (var unit in this)
            {
                if (unit.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only in DeletedList, the users removed but not yet deleted by a save.
        /// </summary>
        public bool ContainsDeleted(Guid id)
        {
            foreach (User item in DeletedList)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        public static UserList NewUserList()
        {
            return DataPortal.Create<UserList>();
        }

        public static UserList GetUserList()
        {
            return DataPortal.Fetch<UserList>();
        }

        private UserList()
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
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetUserList", sqlConnection.Connection))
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

        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = this.RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
            {
                this.Add(User.GetUser(dr));
            }
          
            RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// The authorization check runs before any connection is opened or any child is saved.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        /// <summary>
        /// The generator id is stored as a string here and parsed back into a Guid in
        /// DataPortal_Fetch(UserListCriteria). The data portal routes this call to that overload
        /// because of the argument type.
        /// </summary>
        public static UserList GetUserListForGeneratorId(Guid generatorId)
        {
            UserListCriteria key = new UserListCriteria();
            key.Type = CriteriaType.GUID;
            key.Parameter = generatorId.ToString();
            key.ProcName = "[RAM].[GetUserListForGeneratorId]";
            return DataPortal.Fetch<UserList>(key);
        }

        /// <summary>
        /// Works the same as GetUser: it returns an existing user or adds a new one.
        /// </summary>
        public User AddUser(string strUserName)
        {
            User userObject = GetUser(strUserName);

            return userObject;
        }

        /// <summary>
        /// Names are compared without regard to case, so "ADMIN" matches a stored "admin" and the
        /// existing user is returned. When nothing matches, a new user is added to this list with
        /// only Name set and UserGUID set to Guid.Empty. Calling this method can therefore grow the
        /// list.
        /// </summary>
        public User GetUser(string strUserName)
        {
            foreach (User user in this)
            {
                if (string.Compare(user.Name, strUserName, true) == 0)
                {
                    Logger.Instance.Write(LogMessageLevels.Debug, "User {0} exists. ", strUserName);

                    return user;
                }
            }

            Logger.Instance.Write(LogMessageLevels.Info, "User {0} doesnt exists. Adding User...", strUserName);

            User newUserObject = AddNew();           
            newUserObject.Name = strUserName;
            newUserObject.UserGUID = Guid.Empty;

            return newUserObject;
        }

        protected void DataPortal_Fetch(UserListCriteria criteria)
        {
            using (SqlConnectionManager sqlConnection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The command text comes from criteria.ProcName and runs as a stored procedure.
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = sqlConnection.Connection;
                    cmd.CommandText = criteria.ProcName;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // Only the GUID type adds a parameter. Guid.Parse throws a FormatException if
                    // Parameter is not a valid Guid string.
                    switch (criteria.Type)
                    {
                        case CriteriaType.GUID:
                            cmd.Parameters.AddWithValue("@GeneratorId", Guid.Parse(criteria.Parameter));
                            break;
                    }

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Authors go into a new UserList, not into this instance. Each user's Id is read right
        /// after AddNew, before any save, and that Id is the key for the notes, the generator map
        /// entry and the detail import. Users are saved before the map that refers to their Ids.
        /// Details are imported only after both saves.
        /// </summary>
        public void ImportAuthor(ImportParameter importData, XElement parentElement, Guid generatorId)
        {
            IEnumerable<XElement> authors = importData.XMLDocumentHelper.GetElements(parentElement, "author");

            UserList userList = UserList.NewUserList();
            GeneratorAuthorMap generatorAuthorMap = GeneratorAuthorMap.NewGeneratorAuthorMap();
            var keyValuDic = new Dictionary<Guid, XElement>();
            foreach (XElement author in authors)
            {
                User user = userList.AddNew();

                XElement nameElement = importData.XMLDocumentHelper.GetElement(author, "name");
                // A missing name element leaves Name unset. A revision attribute counts only if it
                // parses as an int.
                if (nameElement != null)
                {
                    user.Name = nameElement.Value;
                }

                XAttribute revision = author.Attribute("revision");
                int resRevionsion;
                if (revision != null && int.TryParse(revision.Value, out resRevionsion))
                {
                    user.Revision = resRevionsion;
                }
                user.UserGUID = Guid.Empty;

                NotesList notes = NotesList.NewNotesList();
                notes.Import(importData, author, user.Id.ToString());

                // The dictionary keeps the author element for each user Id so that details can be
                // imported after the users are saved.
                keyValuDic[user.Id] = author;
                GeneratorAuthor generatorAuthor = generatorAuthorMap.AddNew();
                generatorAuthor.AuthorId = user.Id;
                generatorAuthor.GeneratorId = generatorId;
            }
            userList.Save();
            generatorAuthorMap.Save();

            foreach(var key in keyValuDic.Keys)
            {
                UserDetailList userDetailList = UserDetailList.NewUserDetailList();
                var value = keyValuDic[key];
                userDetailList.ImportAuthorDetails(importData, value, key);
            }

            keyValuDic.Clear();
        }

        /// <summary>
        /// Holds plain public fields. ProcName is run directly as the stored procedure name, and
        /// Type decides how Parameter is bound.
        /// </summary>
        public class UserListCriteria
        {
            public CriteriaType Type;
            public string ProcName;
            public string Parameter;
        }

        /// <summary>
        /// GUID is the only value, and it is the only case handled when parameters are bound.
        /// </summary>
        public enum CriteriaType
        {
            GUID = 1,
        }
    }
}
