/*
 * Defines the OCIL question business object that the typed question classes build on, as a CSLA
 * child that is loaded from a data reader and saved through RAM stored procedures. GetQuestion
 * reads TypeId first so that NewQuesiton can build the matching subclass, then Fetch fills the
 * fields and MarkOld flags the object as existing. The related collections (test actions, question
 * texts, notes, steps, instruction, references) load lazily on first read, either as new empty
 * objects or from the database, and each is held both in a backing field and in the field manager.
 * On insert or update the instruction is saved first, then the question row, then SaveProperties
 * saves whichever related lists were touched. Subclasses hook in by overriding the parameter
 * builders, LoadAdditionalProperties, AddDefaultConditions, UpdateReferences and the answer
 * methods.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Csla;
using Csla.Core;
using Csla.Data;
using Alvovio.AM.Util;
using Alvovio.Logging;


namespace Alvovio.AM.Business
{
    //**************************************************************************************************
    // Automatically generated OCIL configuration business object for OCIL question object.
    // This is to be implemented by each question type.
    // parent: Test question
    // child: none
    //**************************************************************************************************

    [Serializable]
    public class Question : BusinessBase<Question>
    {
        #region Business Methods

        // QuestionGuidProperty - Guid that is not null
        // this can auto-assign a unique number to every new Question
        public static readonly PropertyInfo<System.Guid> QuestionGuidProperty = RegisterProperty<System.Guid>(p => p.QuestionGuid, "QuestionGuid");
        /// <summary>
        /// The constructor sets a fresh Guid here, and Fetch overwrites it with the stored value;
        /// FormAddQuestionCommand sends Guid.Empty as NULL.
        /// </summary>
        public System.Guid QuestionGuid
        {
            get { return GetProperty<System.Guid>(QuestionGuidProperty); }
            set { SetProperty<System.Guid>(QuestionGuidProperty, value); }
        }

        // TestActionListProperty
        public static readonly PropertyInfo<TestActionList> TestActionListProperty = RegisterProperty<TestActionList>(new PropertyInfo<TestActionList>("TestActionList Object"));

        // TestActionList Conditions
        protected TestActionConditionMapList _testActionConditionMapList;
        /// <summary>
        /// Both condition fields stay null until GetTestActionMapList fills them; SaveProperties
        /// saves them only when non-null, and runs UpdateReferences after the condition list is
        /// saved.
        /// </summary>
        protected ConditionList _conditionList;
        // TestActionList Collection - not saved
        private TestActionList _testActionList;
        /// <summary>
        /// On the first read a new question gets an empty list, and an existing one fetches its
        /// test actions by this question's Id. LoadProperty registers the list, so FieldExists is
        /// true afterwards and later reads return the cached field without another database call.
        /// </summary>
        public TestActionList TestActionList
        {
            get
            {
                if (!FieldManager.FieldExists(TestActionListProperty))
                {
                    if (this.IsNew)
                    {
                      _testActionList = TestActionList.NewTestActionList();
                    }
                    else
                    {
                        TestActionList.TestActionForQuestionIdCriteria criteria = new TestActionList.TestActionForQuestionIdCriteria();
                        criteria.QuestionId = this.Id;
                        _testActionList = TestActionList.GetTestActionList(criteria);
                    }
                    LoadProperty(TestActionListProperty, _testActionList);
                }
                return _testActionList;
            }
        }

        // QuestionTestListProperty
        public static readonly PropertyInfo<QuestionTextList> QuestionTestListProperty = RegisterProperty<QuestionTextList>(new PropertyInfo<QuestionTextList>("QuestionTextList Object"));

        // QuestionTextList Collection - not saved
        private QuestionTextList _questionTextList;
        /// <summary>
        /// Same lazy pattern as TestActionList: empty for a new question, otherwise loaded by Id,
        /// then cached through LoadProperty.
        /// </summary>
        public QuestionTextList QuestionTextList
        {
            get
            {
                if (!FieldManager.FieldExists(QuestionTestListProperty))
                {
                    if (this.IsNew)
                    {
                        _questionTextList = QuestionTextList.NewQuestionTextList();
                    }
                    else
                    {
                        _questionTextList = QuestionTextList.GetQuestionTextList(Id);
                    }
                    LoadProperty(QuestionTestListProperty, _questionTextList);
                }
                return _questionTextList;
            }
        }

        /// <summary>
        /// Set by Fetch when the reader has a TestActionId column, and by AddTestAction;
        /// GetTestActionMapList uses it to load the conditions of an existing question.
        /// </summary>
        private string _strTestActionId;
        public string TestActionId
        {
            get
            {
                return _strTestActionId;
            }
        }

        public string QuestionText
        {
            get
            {
                // A single text is returned as stored, with no newline added.
                if (QuestionTextList.Count == 1)
                {
                    return QuestionTextList[0].Text;
                }

                // Several texts are joined with AppendLine, so every line, the last included, ends
                // with a newline: texts "A" and "B" give "A", newline, "B", newline. An empty list
                // skips the loop and gives an empty string.
                StringBuilder stb = new StringBuilder();
                foreach (QuestionText questionText in QuestionTextList)
                {
                    stb.AppendLine(questionText.Text);
                }
                return stb.ToString();
            }
        }
        
        public static readonly PropertyInfo<System.Guid> OcilIdProperty = RegisterProperty<System.Guid>(p => p.OcilId, "OcilId");
        /// <summary>
        /// Fetch does not read this column, so a loaded question keeps Guid.Empty unless a caller
        /// sets it; AddTestAction and AddNotes copy it into the new child objects, and
        /// FormAddQuestionCommand sends Guid.Empty as NULL.
        /// </summary>
        public System.Guid OcilId
        {
            get { return GetProperty<System.Guid>(OcilIdProperty); }
            set { SetProperty<System.Guid>(OcilIdProperty, value); }
        }

        // NotesListProperty
        public static readonly PropertyInfo<NotesList> NotesListProperty = RegisterProperty<NotesList>(new PropertyInfo<NotesList>("NotesList Object"));

        // NotesList Collection - not saved
        private NotesList _notesList;
        /// <summary>
        /// Lazy: empty for a new question, otherwise loaded by this question's Id, then cached
        /// through LoadProperty.
        /// </summary>
        public NotesList NotesList
        {
            get
            {
                if (!FieldManager.FieldExists(NotesListProperty))
                {
                    if (this.IsNew)
                    {
                        _notesList = NotesList.NewNotesList();
                    }
                    else
                    {
                        _notesList = NotesList.GetNotesListForId(this.Id);
                    }
                    LoadProperty(NotesListProperty, _notesList);
                }
                return _notesList;
            }
            // Copy uses this setter to hand over a copied list; loading it into the field manager
            // stops the getter from fetching over it.
            internal set
            {
                _notesList = value;
                LoadProperty(NotesListProperty, _notesList);
            }
        }

        // StepListProperty
        public static readonly PropertyInfo<StepList> StepListProperty = RegisterProperty<StepList>(new PropertyInfo<StepList>("StepList Object"));
        private StepList _stepList;
        /// <summary>
        /// An existing question loads its steps by InstructionId. When InstructionId is null, null
        /// is loaded into the field manager, so this and later reads return null without retrying.
        /// </summary>
        public StepList StepList
        {
            get
            {
                if (!FieldManager.FieldExists(StepListProperty))
                {
                    if (this.IsNew)
                    {
                        _stepList = StepList.NewStepList();
                    }
                    else if (InstructionId != null)
                    {
                        _stepList = StepList.GetStepListForInstructionId(InstructionId.Value);
                    }
                    LoadProperty(StepListProperty, _stepList);
                }
                return _stepList;
            }
            internal set
            {
                _stepList = value;
                LoadProperty(StepListProperty, _stepList);
            }
        }

        // InstructionProperty
        public static readonly PropertyInfo<Instruction> InstructionProperty = RegisterProperty<Instruction>(new PropertyInfo<Instruction>("Instruction Object"));
        private Instruction _instruction;
        /// <summary>
        /// Same pattern as StepList: new instruction for a new question, fetched by InstructionId
        /// for an existing one, and null cached when there is no InstructionId.
        /// </summary>
        public Instruction Instruction
        {
            get
            {
                if (!FieldManager.FieldExists(InstructionProperty))
                {
                    if (this.IsNew)
                    {
                        _instruction = Instruction.NewInstruction();
                    }
                    else if(InstructionId != null)
                    {
                        _instruction = Instruction.GetInstruction(InstructionId.Value);
                    }
                    LoadProperty(InstructionProperty, _instruction);
                }
                return _instruction;
            }
            internal set
            {
                _instruction = value;
                LoadProperty(InstructionProperty, _instruction);
            }
        }

        public static readonly PropertyInfo<ReferenceList> ReferenceListProperty = RegisterProperty<ReferenceList>(new PropertyInfo<ReferenceList>("ReferenceList Object"));
        private ReferenceList _referenceList;
        /// <summary>
        /// Only a new question gets a list here; for an existing question null is loaded and
        /// returned, and AddInstructionsStepsNRefs creates a list itself in that case.
        /// </summary>
        public ReferenceList ReferenceList
        {
            get
            {
                if (!FieldManager.FieldExists(ReferenceListProperty))
                {
                    if (this.IsNew)
                    {
                        _referenceList = ReferenceList.NewReferenceList();                        
                    }
                    LoadProperty(ReferenceListProperty, _referenceList);
                }
                return _referenceList;
            }
        }
        #endregion

        #region Methods
        public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id, "Id");
        /// <summary>
        /// The constructor builds this key; every lookup of related lists and every stored
        /// procedure call uses it.
        /// </summary>
        public string Id
        {
            get { return GetProperty<string>(IdProperty); }
            set { SetProperty<string>(IdProperty, value); }
        }

        public static readonly PropertyInfo<int> RevisionProperty = RegisterProperty<int>(p => p.Revision, "Revision");
        public int Revision
        {
            get { return GetProperty<int>(RevisionProperty); }
            set { SetProperty<int>(RevisionProperty, value); }
        }

        public static readonly PropertyInfo<Nullable<System.Guid>> InstructionIdProperty = RegisterProperty<Nullable<System.Guid>>(p => p.InstructionId, "Instruction Id");
        /// <summary>
        /// The constructor sets Guid.Empty, which FormAddQuestionCommand writes as NULL, exactly as
        /// it does for no value.
        /// </summary>
        public Nullable<System.Guid> InstructionId
        {
            get { return GetProperty<Nullable<System.Guid>>(InstructionIdProperty); }
            set { SetProperty<Nullable<System.Guid>>(InstructionIdProperty, value); }
        }

        public static readonly PropertyInfo<Nullable<byte>> TypeIdProperty = RegisterProperty<Nullable<byte>>(p => p.TypeId, "Type Id");
        /// <summary>
        /// NewQuesiton picks the subclass from this value. AddTestAction, GetQuestionTypeText and
        /// GetDefaultAnswerText read TypeId.Value, which throws InvalidOperationException when it
        /// is null.
        /// </summary>
        public Nullable<byte> TypeId
        {
            get { return GetProperty<Nullable<byte>>(TypeIdProperty); }
            set { SetProperty<Nullable<byte>>(TypeIdProperty, value); }
        }

        // HTMLTextProvperty
        public static readonly PropertyInfo<string> HTMLTextProperty = RegisterProperty<string>(p => p.HTMLText, "HTML Text");
        public string HTMLText
        {
            get { return GetProperty<string>(HTMLTextProperty); }
            set { SetProperty<string>(HTMLTextProperty, value); }
        }
        #endregion

        #region Factory Methods
        
        /// <summary>
        /// Creates through the CSLA data portal as a child, which runs Child_Create and so
        /// LoadDefaultProperties.
        /// </summary>
        internal static Question NewQuestion()
        {
            return DataPortal.CreateChild<Question>();
        }

        /// <summary>
        /// Make sure to setup the Necessary default values here.
        /// </summary>
        [Csla.RunLocal]
        protected override void Child_Create()
        {
            LoadDefaultProperties();
            new DataPortalHookArgs();
            base.Child_Create();
        }

        /// <summary>
        /// Virtual so a subclass can add its own defaults; the base sets only Revision to 0.
        /// </summary>
        protected virtual void LoadDefaultProperties()
        {
            // DO NOT load values for the ID, let the DB assign unique values for these.
            // although these are primary keys in this class, we dont load the value for this,
            // since this will be updated from the DB.
            LoadProperty<int>(RevisionProperty, 0);
        }



        /// <summary>
        /// Runs for every instance, including ones that Fetch fills afterwards, so the generated
        /// Guid and Id here are replaced by the stored values for loaded questions.
        /// </summary>
        protected Question()
        {
            this.QuestionGuid = System.Guid.NewGuid();

            // The Id takes the form "ocil:" + QuestionGuid + ":" + the question id type string +
            // ":1", so it changes with each new Guid.
            this.Id = "ocil:" + this.QuestionGuid.ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.QuestionId) + ":1";

            OcilHelper.IsValidOcilPattern(PatternType.QuestionId, Id, false);

            // Guid.Empty rather than null, so the Instruction and StepList getters take their
            // non-null branch; it is still sent to the database as NULL.
            this.InstructionId = Guid.Empty;            
            // Marks the object as a child, so it is saved through its parent's data portal call,
            // not on its own.
            MarkAsChild();
        }

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            // Required columns are read by name; their values go in through LoadProperty, which
            // does not mark the object dirty.
            LoadProperty<string>(IdProperty, dr.GetString("Id"));
            LoadProperty<System.Guid>(QuestionGuidProperty, dr.GetGuid("QuestionGuid"));
            LoadProperty<int>(RevisionProperty, dr.GetInt32("Revision"));
            LoadProperty<Nullable<System.Guid>>(InstructionIdProperty, (Nullable<System.Guid>)dr.GetValue("InstructionId"));
            LoadProperty<Nullable<byte>>(TypeIdProperty, (Nullable<byte>)dr.GetValue("TypeId"));

            // GetString by name throws IndexOutOfRangeException when the result set has no such
            // column; that is caught and logged, and HTMLText keeps whatever value it already had.
            try
            {
                LoadProperty<string>(HTMLTextProperty, dr.GetString("HTMLText"));
            }
            catch (System.IndexOutOfRangeException)
            {
                // this could occur in some footprint version, this proc is used in where HTMLText is not returned
                // hence this basically is ignored.
                // use one use needs this, use another stored proc for getting HTML Text.
                Logger.Instance.Warning("Unable to get 'HTMLText' for question id '{0}'", Id);
            }

            try
            {
                // Optional like HTMLText: when the column is missing, _strTestActionId stays
                // unchanged and a warning is logged.
                _strTestActionId = dr.GetString("TestActionId");
            }
            catch (System.IndexOutOfRangeException)
            {
                Logger.Instance.Warning("Unable to get 'TestActionId' for question id '{0}'", Id);
            }

            // Runs after the base columns, so a subclass override reads its own columns from the
            // same current row.
            LoadAdditionalProperties(dr);
            
            //call the datareader hook
            new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Override this class to load additional data properties.
        /// </summary>
        /// <param name="dr"></param>
        protected virtual void LoadAdditionalProperties(SafeDataReader dr) { }

        private void Child_Insert()
        {
            // Runs the authorization helper before any database work.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            // The instruction is saved before the question row, whose @InstructionId carries its
            // id; the result of Save is assigned back because CSLA returns the saved object.
            if (this._instruction != null)
            {
                this._instruction = this._instruction.Save();
            }

            using (var cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestion", cn.Connection))
                {
                    FormAddQuestionCommand(cmd);
                    new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
            
            // Related lists are saved after the question row is written.
            SaveProperties();
        }

        /// <summary>
        /// Each list is saved only when its backing field is non-null, i.e. when a getter, setter
        /// or GetTestActionMapList has populated it; untouched lists are skipped without any
        /// database load. Order: notes, steps, references, texts, test actions, conditions,
        /// condition maps.
        /// </summary>
        protected virtual void SaveProperties()
        {
            if (_notesList != null)
            {
                _notesList = _notesList.Save();
            }

            if (_stepList != null)
            {
                _stepList = _stepList.Save();
            }

            if (_referenceList != null)
            {
                _referenceList = _referenceList.Save();
            }

            if (_questionTextList != null)
            {
                _questionTextList = _questionTextList.Save();
            }

            if (_testActionList != null)
            {
                _testActionList = _testActionList.Save();
            }

            if (_conditionList != null)
            {
                _conditionList = _conditionList.Save();
                // Runs only after the condition list is saved, so an override works with the saved
                // conditions.
                UpdateReferences();
            }

            if (_testActionConditionMapList != null)
            {
                _testActionConditionMapList = _testActionConditionMapList.Save();
            }
        }

        private void SaveQuestionToQuestionTextMap()
        {
        }

        /// <summary>
        /// Shared by Child_Insert and Child_Update, so both procedures receive the same parameter
        /// set.
        /// </summary>
        protected virtual void FormAddQuestionCommand(SqlCommand cmd)
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Id", ReadProperty<string>(IdProperty)).DbType = DbType.String;
            // Guid.Empty is sent as DBNull instead of an all-zero Guid.
            cmd.Parameters.AddWithValue("@QuestionGuid", (ReadProperty<System.Guid>(QuestionGuidProperty).Equals(System.Guid.Empty)) ? (System.Object)DBNull.Value : ReadProperty<System.Guid>(QuestionGuidProperty)).DbType = System.Data.DbType.Guid;
            cmd.Parameters.AddWithValue("@Revision", ReadProperty<int>(RevisionProperty)).DbType = DbType.Int32;
            // Null and Guid.Empty both become DBNull; a new question that never got an instruction
            // still holds the constructor's Guid.Empty and so sends NULL.
            cmd.Parameters.AddWithValue("@InstructionId", (ReadProperty<Nullable<System.Guid>>(InstructionIdProperty).Equals(Guid.Empty) || !ReadProperty<Nullable<System.Guid>>(InstructionIdProperty).HasValue) ? (System.Object)DBNull.Value : (System.Object)ReadProperty<Nullable<System.Guid>>(InstructionIdProperty)).DbType = DbType.Guid;
            // A missing TypeId is sent as DBNull.
            cmd.Parameters.AddWithValue("@TypeId", ReadProperty<Nullable<byte>>(TypeIdProperty) == null ? (System.Object)DBNull.Value : (System.Object)ReadProperty<Nullable<byte>>(TypeIdProperty)).DbType = DbType.Byte;
            cmd.Parameters.AddWithValue("@OcilId", (ReadProperty<System.Guid>(OcilIdProperty).Equals(Guid.Empty)) ? (System.Object)DBNull.Value : (System.Object)ReadProperty<System.Guid>(OcilIdProperty)).DbType = DbType.Guid;
            cmd.Parameters.AddWithValue("@HTMLText", ReadProperty<string>(HTMLTextProperty)).DbType = DbType.String;

            // The type-specific parameters are appended after the shared ones.
            AddRemainingParamsToAddQuestion(cmd);
        }

        protected virtual void AddRemainingParamsToAddQuestion(SqlCommand cmd)
        {
            // The base passes NULL for all five default-answer parameters so the procedure always
            // receives them; a subclass overrides only the one that matches its answer type.
            AddStringDefaultAnswer(cmd);
            AddNumericDefaultAnswer(cmd);
            AddChoiceDefaultAnswerId(cmd);
            AddBooleanDefaultAnswer(cmd);
            AddBooleanModelId(cmd);
        }

        protected virtual void AddStringDefaultAnswer(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@StringDefaultAnswer", DBNull.Value).DbType = DbType.String;
        }

        protected virtual void AddNumericDefaultAnswer(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@NumericDefaultAnswer", DBNull.Value).DbType = DbType.Decimal;
        }

        protected virtual void AddChoiceDefaultAnswerId(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@ChoiceDefaultAnswerId", DBNull.Value).DbType = DbType.String;
        }

        protected virtual void AddBooleanModelId(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@BooleanModelId", DBNull.Value).DbType = DbType.Byte;
        }

        protected virtual void AddBooleanDefaultAnswer(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@BooleanDefaultAnswer", DBNull.Value).DbType = DbType.Boolean;
        }

        protected virtual void AddDefaultConditions()
        {
            // Called by AddTestAction; the base only writes a trace message.
            Logger.Instance.Write(LogMessageLevels.Trace, "Not implemented for '{0}' this question type.", this.GetType().ToString());
        }

        protected virtual void UpdateReferences()
        {
            // Called from SaveProperties after conditions are saved; the base only writes a trace
            // message.
            Logger.Instance.Write(LogMessageLevels.Trace, "Not implemented for '{0}' this question type.", this.GetType().ToString());
        }

        private void Child_Update()
        {
            // Same sequence as Child_Insert: authorize, save instruction, run the procedure with
            // the same parameters, then save the related lists.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            if (this._instruction != null)
            {
                this._instruction = this._instruction.Save();
            }

            using (var cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestion", cn.Connection))
                {
                    FormAddQuestionCommand(cmd);
                    new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }

            }
            
            SaveProperties();
        }

        private void Child_DeleteSelf()
        {
            // Deletes only the question row by Id; no related list is deleted here.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestion", cn.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty<string>(IdProperty)).DbType = DbType.String;
                    new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void DeleteImportRelatedData()
        {
        }

        //RAM specific
        private void DeleteQuestionChoiceGroupMap()
        {
            // An empty or null Id returns without opening a connection.
            string strId = ReadProperty<string>(IdProperty);
            if (string.IsNullOrEmpty(strId))
            {
                return;
            }
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("[RAM].[DeleteQuestionChoiceGroupMap]", cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.AddWithValue("@Id", strId).DbType = DbType.String;
                    cm.ExecuteNonQuery();
                }
            }
        }

        private void DeleteNotes()
        {
            // An empty or null Id returns without opening a connection.
            string strId = ReadProperty<string>(IdProperty);
            if (string.IsNullOrEmpty(strId))
            {
                return;
            }
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand("[RAM].[DeleteNotes]", cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.AddWithValue("@Id", strId).DbType = DbType.String;
                    cm.ExecuteNonQuery();
                }
            }
        }
        #endregion

        internal static Question GetQuestion(SafeDataReader dr)
        {
            // The subclass is chosen from TypeId before Fetch, so virtual overrides such as
            // LoadAdditionalProperties already apply while reading.
            Question question = NewQuesiton((Nullable<byte>)dr.GetValue("TypeId"));
            question.MarkAsChild();
            question.Fetch(dr);
            // MarkOld makes the next save of this child go to Child_Update rather than
            // Child_Insert.
            question.MarkOld();
            // Rules are checked after all values are loaded, because LoadProperty does not run
            // them.
            question.BusinessRules.CheckRules();
            return question;
        }

        private static Question NewQuesiton(Nullable<byte> QuestionType)
        {
            // A null type id, like any value the switch does not match, gives a plain Question.
            if (!QuestionType.HasValue)
            {
                return new Question();
            }

            switch ((OcilTypes)QuestionType.Value)
            {
                case OcilTypes.Boolean:
                    return new BooleanQuestion();
                case OcilTypes.Choice:
                    return new ChoiceQuestion();
                case OcilTypes.String:
                    return new StringQuestion();
                case OcilTypes.Numeric:
                    return new NumericQuestion();
                default:
                    return new Question();
            }
        }
        #endregion

        #region Other Methods. Might change these later.
        /// <summary>
        /// Copies this question's data into the given question, or into a new one when none is given.
        /// </summary>
        /// <returns></returns>
        public virtual Question Copy(Question ques = null)
        {
            Question question;

            // With no target, a new child question is created with its own Id and QuestionGuid; a
            // given target keeps its Id, QuestionGuid and OcilId, since none of them is copied.
            if (ques == null)
            {
                question = Question.NewQuestion();
            }
            else
            {
                question = ques;
            }
            question.Revision = this.Revision;
            question.TypeId = this.TypeId;
            question.HTMLText = this.HTMLText;
      
            // Reading this.NotesList and the other source lists triggers their lazy load; the
            // copies are keyed to the target's Id.
            question.NotesList = this.NotesList.Copy(question.Id);
            // For a new source the Instruction getter creates an instruction, so this branch runs;
            // the copied steps are keyed to the copied instruction's Id.
            if (this.Instruction != null)
            {
                question.Instruction = this.Instruction.Copy();
                question.StepList = this.StepList.Copy(question.Instruction.Id);
                question.InstructionId = question.Instruction.Id;
            }

            // Texts are added with the target's Id; they are appended to whatever texts the target
            // already holds.
            foreach (QuestionText questiontext in this.QuestionTextList)
            {
                question.AddQuestionText(questiontext.Text, questiontext.ReferenceId);
            }

            // The target gets a fresh test action, not a copy of the source's; this needs TypeId,
            // which was copied above.
            question.AddTestAction();
            return question;
        }

        internal string AddTestAction()
        {
            // Appends to the lazily loaded list and records the new id in _strTestActionId before
            // AddDefaultConditions runs, so subclass conditions can refer to it. TypeId.Value
            // throws InvalidOperationException when TypeId is null.
            TestAction testAction = TestActionList.AddNew();
            testAction.OcilId = OcilId;
            testAction.QuestionId = this.Id;
            testAction.TypeId = TypeId.Value;
            _strTestActionId = testAction.Id;
            AddDefaultConditions();
            return testAction.Id;
        }

        public void RemoveTestAction()
        {
            foreach (TestAction testAction in TestActionList)
            {
                // Only the first matching test action is removed; the break also ends the loop
                // right after the removal, before the enumeration continues.
                if (testAction.QuestionId == this.Id)
                {
                    TestActionList.Remove(testAction.Id);
                    break;
                }
            }
        }

        public void AddQuestionText(string strText, string strReferenceId)
        {
            // The text is keyed to this question's Id.
            QuestionText questiontext = QuestionTextList.AddNew();
            questiontext.QuestionId = this.Id;
            questiontext.Text = strText;
            questiontext.ReferenceId = strReferenceId;
        }

        public void RemoveQuestionText()
        {
            // Removes every text, including any loaded from the database.
            QuestionTextList.Clear();
        }

        public void AddNotes(string strNotes, string strCreatedBy, string strModifiedBy)
        {
            // Empty or null note text is logged at Info level and nothing is added.
            if (string.IsNullOrEmpty(strNotes))
            {
                Logger.Instance.Write(LogMessageLevels.Info, "parameter 'Notes' is empty.");
                return;
            }

            // The note is keyed with this question's Id and OcilId, and both dates are set to the
            // current UTC time as a string.
            Notes notes = NotesList.AddNew();
            notes.OcilId = OcilId;
            notes.Id = Id;
            notes.Note = strNotes;

            notes.CreatedBy = strCreatedBy;
            notes.CreatedDate = System.DateTime.UtcNow.ToString();

            notes.ModifiedBy = strModifiedBy;
            notes.ModifiedDate = System.DateTime.UtcNow.ToString();
        }        
        #endregion

        #region Calculation/Evaludation Methods

        public virtual void SetHopRef(string strAnswerText, string strHopRef)
        {
            // The base only stamps the first question text's ModifiedDate and logs, so at least
            // one question text must exist; index 0 on an empty list throws.
            QuestionTextList[0].ModifiedDate = System.DateTime.UtcNow.ToString();
            Logger.Instance.Write(LogMessageLevels.Info, "'SetHopRef' Called from '{0}' class object", this.GetType().ToString());
        }

        /// <summary>
        /// This is maintained for RAM. .currently RAM does not support multiple steps but thats what OCIL pattern 
        /// supports hence this interface is designed in that way.
        /// </summary>
        /// <param name="instrTitle"></param>
        /// <param name="stepDesc"></param>
        /// <param name="stepRef"></param>
        /// <param name="stepRefVal"></param>
        public void AddInstructionsStepsNRefs(string instrTitle, string stepDesc, string stepRef, string stepRefVal)
        {
            // Work stops at the first missing input: no title does nothing, a title alone sets the
            // instruction, a step description adds one step, and a reference needs both stepRef
            // and stepRefVal.
            if (string.IsNullOrEmpty(instrTitle))
            {
                return;
            }

            // The getter can return null for an existing question without an InstructionId; in
            // that case a new instruction is created and assigned through the internal setter.
            Instruction instruction = Instruction;
            if (instruction == null)
            {
                instruction = Instruction.NewInstruction();
                Instruction = instruction;
            }
            // Keeps InstructionId in step with the instruction so FormAddQuestionCommand sends its
            // id.
            this.InstructionId = instruction.Id;
            instruction.Title = instrTitle;

            if (string.IsNullOrEmpty(stepDesc))
            {
                return;
            }

            StepList stepList = this.StepList;
            Step step = stepList.AddNew();
            // Each call adds one step with a fresh Guid, linked to the instruction through
            // InstructionId.
            step.Id = System.Guid.NewGuid();
            step.ParentStepId = Guid.Empty;
            step.InstructionId = instruction.Id;
            step.CreatedDate = System.DateTime.UtcNow.ToString();
            step.ModifiedDate = System.DateTime.UtcNow.ToString();

            step.Description = stepDesc;

            if (string.IsNullOrEmpty(stepRef) || string.IsNullOrEmpty(stepRefVal))
            {
                return;
            }

            ReferenceList refs = ReferenceList;
            if (refs == null)
            {
                _referenceList = ReferenceList.NewReferenceList();
                LoadProperty(ReferenceListProperty, _referenceList);
                refs = _referenceList;
            }
            Reference refer = refs.AddNew();
            // The reference is linked to the step by using the step's Guid as its Id string.
            refer.Id = step.Id.ToString();
            refer.HRef = stepRef;
            refer.Value = stepRefVal;
        }

        // TestActionMapList Collection
        protected void GetTestActionMapList()
        {
            // Each field is filled only while null, so repeated calls keep existing lists. A new
            // question gets empty lists; an existing one loads them by TestActionId, which comes
            // from Fetch or AddTestAction.
            if (_conditionList == null)
            {
                if (this.IsNew)
                {
                    _conditionList = ConditionList.NewConditionList();
                }
                else
                {
                    _conditionList = ConditionList.GetConditionListForTestActionId(TestActionId);
                }
            }

            if (_testActionConditionMapList == null)
            {
                if (this.IsNew)
                {
                    _testActionConditionMapList = TestActionConditionMapList.NewTestActionConditionMapList();
                }
                else
                {
                    _testActionConditionMapList = TestActionConditionMapList.GetTestActionConditionMapListForTestActionId(TestActionId);
                }
            }
        }
              
        /// <summary>
        /// Subclass needs to implement this, 
        /// pass this call to the Test Action and get the condition result associated
        /// with the TestActions.
        /// not saved into the DB
        /// </summary>
        /// <param name="strAnswerText"></param>
        /// <returns></returns>
        public virtual ConditionResult GetResult(string strAnswerText)
        {
            // The base returns FAIL for any answer text.
            Logger.Instance.Write(LogMessageLevels.Trace, "Not implemented for this question type. Returing 'FAIL'.");
            return ConditionResult.FAIL;
        }

        public virtual void SetResult(string strAnswerText, ConditionResult conditionResult)
        {
            // Like SetHopRef, the base only stamps the first question text and logs, so at least
            // one text must exist.
            QuestionTextList[0].ModifiedDate = System.DateTime.UtcNow.ToString();
            Logger.Instance.Write(LogMessageLevels.Info, "'SetResult' Called from '{0}' class object", this.GetType().ToString());
        }

        public virtual short GetSeverity(string strAnswerText)
        {
            // The base returns 0 for any answer text.
            Logger.Instance.Write(LogMessageLevels.Trace, "Not implemented for this question type. Returing 0.");
            return 0;
        }

        public virtual void SetSeverity(string strAnswerText, short severity)
        {
            // The base only stamps the first question text and logs; it needs at least one text.
            QuestionTextList[0].ModifiedDate = System.DateTime.UtcNow.ToString();
            Logger.Instance.Write(LogMessageLevels.Info, "'SetSeverity' Called from '{0}' class object", this.GetType().ToString());
        }

        protected void UpdateConditionResult(Condition condtion)
        {
            // A null condition is logged and left alone.
            if (condtion == null)
            {
                Logger.Instance.Write(LogMessageLevels.Info, "Condition object is null. Cannot set Result");
                return;
            }

            // INFO severity maps to PASS, DISABLED to UNKNOWN, and every other severity to FAIL.
            if ( condtion.Severity == (short)TestActionSeverity.INFO)
            {
                condtion.ResultId = (byte)ConditionResult.PASS;
            }
            else if (condtion.Severity == (short)TestActionSeverity.DISABLED)
            {
                condtion.ResultId = (byte)ConditionResult.UNKNOWN;
            }
            else
            {
                condtion.ResultId = (byte)ConditionResult.FAIL;
            }
            
        }

        public virtual void DeleteAnswer(string strAnswerText)
        {
            // The base only stamps the first question text and logs; it needs at least one text.
            QuestionTextList[0].ModifiedDate = System.DateTime.UtcNow.ToString();
            Logger.Instance.Write(LogMessageLevels.Info, "'DeleteAnswer' Called from '{0}' class object", this.GetType().ToString());
        }
        #endregion

        public string GetQuestionTypeText()
        {
            string typeName = string.Empty;
            // A type id that matches no case leaves the empty string; a null TypeId throws
            // InvalidOperationException.
            switch ((OcilTypes)(TypeId.Value))
            {
                case OcilTypes.Boolean:
                    typeName = "BooleanQuestion";
                    break;
                case OcilTypes.Choice:
                    typeName = "ChoiceQuestion";
                    break;
                case OcilTypes.String:
                    typeName = "StringQuestion";
                    break;
                case OcilTypes.Numeric:
                    typeName = "NumericQuestion";
                    break;
            }

            return typeName;
        }

        public string GetDefaultAnswerText()
        {
            string strAnswerText = string.Empty;
            // Each case casts this to the subclass matching TypeId, as NewQuesiton arranges for
            // loaded questions; a mismatched instance throws InvalidCastException, and an
            // unmatched type id returns an empty string.
            switch ((OcilTypes)(TypeId.Value))
            {
                case OcilTypes.Boolean:
                    strAnswerText = ((BooleanQuestion)this).GetBooleanDefaultAnswerBasedOnModel();
                    break;
                case OcilTypes.Choice:
                    strAnswerText = ((ChoiceQuestion)this).GetChoiceDefaultAnswerText();
                    break;
                case OcilTypes.String:
                    strAnswerText = ((StringQuestion)this).StringDefaultAnswer;
                    break;
                case OcilTypes.Numeric:
                    strAnswerText = ((NumericQuestion)this).NumericDefaultAnswer.ToString();
                    break;
            }

            return strAnswerText;
        }
    }
}
