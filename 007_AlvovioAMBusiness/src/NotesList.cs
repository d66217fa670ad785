/*
 * Keeps the notes of parent records as an editable CSLA collection of Notes children. Fetches run
 * a RAM stored procedure and turn each reader row into a note through Notes.GetNotes. Saving goes
 * through DataPortal_Update, whose Child_Update call has CSLA insert, update or delete each child
 * through that child's own Child_ methods. Copy and Import build new note sets from an existing
 * list or from XML. DeleteNotes removes the stored notes of one parent directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;

using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// NotesList Collection
    /// </summary>
    [Serializable]
    public class NotesList : BusinessListBase<NotesList, Notes>
    {
        /// <summary>
        /// Remove Notes from the list
        /// </summary>
        public void Remove()
        {
            // Removes only the first note, then stops; an already saved note moves to DeletedList
            // so the next save deletes it, and an empty list is left as it is.
            foreach (var details in this)
            {
                Remove(details);
                break;
            }
        }

        /// <summary>
        /// Check if any of the Note belongs to the list
        /// </summary>
        /// <returns></returns>
        public bool Contains()
        {
            // Returns true as soon as the list has one note, since the loop body returns on the
            // first item.
            foreach (var details in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if any of the Note belongs to the list
        /// </summary>
        /// <returns></returns> 
        public bool ContainsDeleted()
        {
            // The same test against DeletedList, which holds removed notes whose delete has not
            // been saved yet.
            foreach (var details in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods (Generic to have good unit test coverage)

        /// <summary>
        /// Create list
        /// </summary>
        /// <returns></returns>
        public static NotesList NewNotesList()
        {
            return DataPortal.Create<NotesList>();
        }

        /// <summary>
        /// Retrieve list 
        /// </summary>
        /// <returns></returns>
        public static NotesList GetNotesList()
        {
            return DataPortal.Fetch<NotesList>();
        }

        /// <summary>
        /// Intialize with required values - for Data Binding use
        /// </summary>
        private NotesList()
        {
            // List-changed events are switched off while the Allow flags are set, then restored to
            // their earlier value.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion
        #region Server-Side Data Access

        /// <summary>
        /// Retrieve all Notess
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetNotesList", ctx.Connection))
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

        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // Reads every row; events stay off during the loop so bound controls are not notified
            // once per added note.
            while (dr.Read())
            {
                // GetNotes reads only the current row, so this loop alone moves the reader
                // forward.
                Add(Notes.GetNotes(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Update an Notess
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Child_Update deletes the notes in DeletedList and saves the remaining children
                // through their Child_ methods, all while the outer connection context is open.
                Child_Update();
            }
        }

        #endregion
        #region Additional Data Portal Methods

        /// <summary>
        /// Retrieve all notes for Id
        /// </summary>
        /// <param name="Id">Id</param>
        /// <returns></returns>
        public static NotesList GetNotesListForId(string Id)
        {
            // The string argument selects the DataPortal_Fetch(string) overload.
            return DataPortal.Fetch<NotesList>(Id);
        }

        /// <summary>
        /// Fill not object for given criteria
        /// </summary>
        /// <param name="Id">Id</param>
        protected void DataPortal_Fetch(string Id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetNotesListForId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", Id).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Builds a new, unsaved list with one new note per item; Id is replaced by newId unless
        /// newId is null or empty. Example: copying two notes with newId "B" gives two notes with
        /// Id "B", the same text and CreatedBy, and ModifiedBy equal to the source note's
        /// CreatedBy.
        /// </summary>
        public NotesList Copy(string newId = null)
        {
            NotesList newNotesList = NewNotesList();
            foreach (var note in Items)
            {
                var newNote = newNotesList.AddNew();
                newNote.Id = string.IsNullOrEmpty(newId) ? note.Id : newId;
                newNote.Note = note.Note;
                // The current UTC time is formatted once with the current culture and parsed back
                // by the two string date setters, so CreatedDate and ModifiedDate get the same
                // value.
                var datetime = DateTime.UtcNow.ToString();
                newNote.CreatedDate = datetime;
                newNote.CreatedBy = note.CreatedBy;
                newNote.ModifiedDate = datetime;
                newNote.ModifiedBy = note.CreatedBy;
            }

            return newNotesList;
        }

        /// <summary>
        /// Fill notes object from xmlStream
        /// </summary>
        /// <param name="importParameter">containing ocilid and CreatedBy</param>
        public void Import(ImportParameter importParameter, XElement parentElement, string parentId)
        {
            // Each child element named notes becomes one new note, whose text is the element's
            // value and whose Id is the given parent id.
            var notesElements = importParameter.XMLDocumentHelper.GetElements(parentElement, "notes");
            foreach (var note in notesElements)
            {
                var notes = AddNew();
                notes.OcilId = importParameter.OcilId;
                notes.Id = parentId;
                notes.Note = note.Value;
                notes.CreatedDate = DateTime.UtcNow.ToString();
                notes.CreatedBy = importParameter.CreatedBy;
                notes.ModifiedDate = DateTime.UtcNow.ToString();
                notes.ModifiedBy = importParameter.CreatedBy;
            }

            // Saves right away, so the imported notes are written through Child_Insert within this
            // call.
            Save();
        }

        /// <summary>
        /// Delete notes for parentId
        /// </summary>
        /// <param name="parentId">Id</param>
        internal void DeleteNotes(string parentId)
        {
            // Runs the delete procedure with the parent id directly against the database,
            // independent of the items in this list and of its save.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteNotes", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", parentId).DbType = DbType.String;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
