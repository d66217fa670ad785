/*
 * Holds one instruction record (a Guid key, a title and an optional language tag for the title) as
 * a CSLA editable root object, and moves it to and from SQL Server through stored procedures. The
 * static factories go through the data portal to the DataPortal_ methods. Each of those opens a
 * connection, binds parameters from the property values and runs one procedure. Insert, update and
 * delete run an admin-or-power-user check before any database work. The import methods build a new
 * instruction and a flat list of steps from an XML question element, link nested steps by parent
 * id, and save the instruction before the steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Linq;
using System.DirectoryServices;

namespace Alvovio.AM.Business
{
  
    [Serializable()]
    public class Instruction : BusinessBase<Instruction>
    {

        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(p => p.Title, "Title");
        public string Title
        {
            get { return  GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }
        public static readonly PropertyInfo<string> TitleLangProperty = RegisterProperty<string>(p => p.TitleLang, "Title Lang");
        public string TitleLang
        {
            get { return GetProperty(TitleLangProperty); }
            set { SetProperty(TitleLangProperty, value); }
        }


        /// <summary>
        /// Returns an unsaved object whose Id is already set by DataPortal_Create, so callers can
        /// link other records to it before it is saved.
        /// </summary>
        public static Instruction NewInstruction()
        {
           return DataPortal.Create<Instruction>();          
        }

        public static Instruction GetInstruction(System.Guid id)
        {
            return DataPortal.Fetch<Instruction>(id);            
        }

        /// <summary>
        /// Deletes by key without loading the object, through DataPortal_Delete(Guid), the same
        /// method a loaded object uses when it deletes itself.
        /// </summary>
        public static void DeleteInstruction(System.Guid id)
        {
            DataPortal.Delete<Instruction>(id);
        }


        private Instruction()
        { }

        /// <summary>
        /// RunLocal keeps creation on the calling side, so the new Guid is made there; TitleLang
        /// starts as null.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            LoadProperty(IdProperty, System.Guid.NewGuid());
            LoadProperty(TitleLangProperty, null);
            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        /// <summary>
        /// Runs RAM.GetInstruction with the given key and copies the returned row into the
        /// properties; rules are checked afterwards so the broken-rule state reflects the loaded
        /// values.
        /// </summary>
        protected void DataPortal_Fetch(System.Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetInstruction", ctx.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd, id);
                    this.Fetch(cmd);

                }
            }
            BusinessRules.CheckRules();
        }


        

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read; with no row the properties keep their defaults and
                // no error is raised.
                if (dr.Read())
                    Fetch(dr);
            }
        }
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(TitleProperty, (dr.GetString("Title")));
            // The IsDBNull check loads a database NULL as null, the same value Insert and Update
            // turn back into DBNull.
            LoadProperty(TitleLangProperty, !dr.IsDBNull("TitleLang") ? dr.GetString("TitleLang") : null); 
            var args = new DataPortalHookArgs(dr);
        }



        /// <summary>
        /// Called by the data portal when a new object is saved; the authorization check comes
        /// before the connection is opened.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddInstruction", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", (ReadProperty(IdProperty))).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Title", (ReadProperty(TitleProperty))).DbType = DbType.String;
                    // A null TitleLang is sent as DBNull.Value because ADO.NET treats a parameter
                    // whose Value is null as not supplied.
                    cmd.Parameters.AddWithValue("@TitleLang", ReadProperty(TitleLangProperty) != null ? (ReadProperty(TitleLangProperty)) : (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Mirrors DataPortal_Insert parameter for parameter, including the DBNull handling of
        /// TitleLang, but runs RAM.UpdateInstruction.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateInstruction", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", (ReadProperty(IdProperty))).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Title", (ReadProperty(TitleProperty))).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TitleLang", ReadProperty(TitleLangProperty) != null? (ReadProperty(TitleLangProperty)): (object)DBNull.Value).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Deleting a loaded object reuses the key-based delete, so both paths share one
        /// authorization check and one procedure.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
             DataPortal_Delete(Id);
        }


        protected void DataPortal_Delete(System.Guid id)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteInstruction", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #region Factory Methods
        /// <summary>
        /// Builds a separate new object with a fresh Id from NewInstruction and copies only Title
        /// and TitleLang; the copy is not saved here.
        /// </summary>
        public Instruction Copy()
        {
            Instruction instruction = NewInstruction();
            instruction.Title = this.Title;
            instruction.TitleLang = this.TitleLang;
            return instruction;
        }

        #endregion


        #region import mehtods

        /// <summary>
        /// Returns without creating anything when the question element has no instructions child or
        /// that child has no title, and question.InstructionId is then left unchanged.
        /// </summary>
        internal void Import(ImportParameter importData, XElement questionElement, Question question)
        {
            XElement instructionElts = importData.XMLDocumentHelper.GetElement(questionElement, "instructions");
            if (instructionElts == null)
                return;

            XElement titleElement = importData.XMLDocumentHelper.GetElement(instructionElts, "title");

            if (titleElement == null)
                return;

            // to be saved
            Instruction instruction = Instruction.NewInstruction();
            // The Id exists before saving because DataPortal_Create generated it, so the question
            // can point at the instruction now.
            question.InstructionId = instruction.Id;
            // prepare the attributes
            XAttribute titleLangAttr = titleElement.Attribute(XNamespace.Xml + "lang");
            // Read as xml:lang; without the attribute TitleLang stays null.
            if (titleLangAttr != null)
                instruction.TitleLang = titleLangAttr.Value;

            instruction.Title = titleElement.Value;



            //saves the steps
            StepList stepList = StepList.NewStepList();
            IEnumerable<XElement> stepElements = importData.XMLDocumentHelper.GetElements(instructionElts, "step");

            // Top-level steps get Guid.Empty as parent; nested steps are gathered into the same
            // stepList by recursion.
            ImportStepList(importData, stepElements, instruction.Id, System.Guid.Empty, stepList);

            // The instruction is saved before the steps, so its row is written before the step
            // rows that carry its Id.
            instruction.Save();
            stepList.Save();
        }

        /// <summary>
        /// Walks the steps depth first. Each step gets a new Guid, the instruction Id and its
        /// parent's Id, and its own step children are handled by a recursive call with this step's
        /// Id as parent. Example: step A containing step B gives A.ParentStepId = Guid.Empty and
        /// B.ParentStepId = A.Id, with A added to the one flat list before B.
        /// </summary>
        private void ImportStepList(ImportParameter importData, IEnumerable<XElement> stepElts, Guid instructionId, Guid subStepId, StepList stepList)
        {

            // An empty sequence ends the recursion.
            if (stepElts.Count() == 0)
                return;

            foreach (XElement stepElt in stepElts)
            {
                Step step = stepList.AddNew();
                step.Id = System.Guid.NewGuid();
                step.ParentStepId = subStepId;
                step.InstructionId = instructionId;
                // Both dates are stored as strings from DateTime.ToString(), so their format
                // follows the current culture.
                step.CreatedDate = System.DateTime.UtcNow.ToString();
                step.ModifiedDate = System.DateTime.UtcNow.ToString();
                XAttribute isDoneAttr = stepElt.Attribute("is_done");
                // A missing is_done means false; bool.Parse accepts only true or false in any
                // letter case and throws FormatException on other text.
                step.IsDone = isDoneAttr != null ? bool.Parse(isDoneAttr.Value) : false;

                XAttribute isRequiredAttr = stepElt.Attribute("is_required");
                // A missing is_required means true, the opposite default to is_done.
                step.IsRequired = isRequiredAttr != null ? bool.Parse(isRequiredAttr.Value) : true;

                XElement desriptionElt = importData.XMLDocumentHelper.GetElement(stepElt, "description");
                if (desriptionElt != null)
                {
                    //preparing step content
                    XAttribute desLangAttr = desriptionElt.Attribute(XNamespace.Xml + "lang");

                    if (desLangAttr != null)
                        step.DescriptionLang = desLangAttr.Value;
                    step.Description = desriptionElt.Value;

                }
                ReferenceList referenceList = ReferenceList.NewReferenceList();
                // References under this step element are imported against the step's Id as a
                // string.
                referenceList.Import(importData, stepElt, step.Id.ToString());

                IEnumerable<XElement> subStepElements = importData.XMLDocumentHelper.GetElements(stepElt, "step");

                ImportStepList(importData, subStepElements, instructionId, step.Id, stepList);

            }

        }
        #endregion


    }
}
