/*
 * Holds a collection of Question business objects and fills it through CSLA data portal fetch
 * overloads. The argument type picks the overload: search criteria, an ocil id Criteria, a
 * questionnaire id string, a question Guid, or no argument. Each overload runs one stored
 * procedure, and LoadCollection/Fetch turn every row into a Question. The class also builds new
 * typed questions in place and imports questions from an XML document. Import handles boolean,
 * numeric and string questions, then shared choice groups, then choice questions, so groups are
 * saved before the question-to-group maps that name them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Data;
using Alvovio.Logging;
using System.Xml.Linq;
using System.Linq;
#endregion

namespace Alvovio.AM.Business {
    /// <summary>
    /// QuestionList business object (<see cref="QuestionList"/> is a collection class).
    /// </summary>
    /// <remarks>
    /// Special Attributes:<br/>
    /// None.
    /// </remarks>
    [Serializable]
    public class QuestionList : BusinessListBase<QuestionList, Question> {

        /// <summary>
        /// Pairs a question's XML element with the id it got during import, so its question text
        /// can be imported after the question list has been saved.
        /// </summary>
        internal class TempQuestionTextQuestion
        {
            public string strQuesId;
            public XElement Elt;
        }

        #region Factory Methods

        /// <summary>
        /// The SearchCriteria argument routes DataPortal.Fetch to the
        /// DataPortal_Fetch(SearchCriteria) overload below.
        /// </summary>
        public static QuestionList SearchQuestion(string QuestionName)
        {
            SearchCriteria searchCriteria = new SearchCriteria(QuestionName, SearhOperation.Contains, SearchCriteriaType.QuestionName);
            QuestionList QuestionList = DataPortal.Fetch<QuestionList>(searchCriteria);
            return QuestionList;
        }
        
       
        
        /// <summary>
        /// The connection stays open for the whole using block; GetSearchCommand fills in the
        /// procedure and parameter, then LoadCollection reads the rows.
        /// </summary>
        protected void DataPortal_Fetch(SearchCriteria searchCriteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = ctx.Connection;
                    GetSearchCommand(cmd, searchCriteria);
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
        
        private void GetSearchCommand(SqlCommand cmd, SearchCriteria searchCriteria)
        { 
            string strError;
            // QuestionName is the only criteria type handled; any other type logs an error and
            // throws before a query runs.
            switch(searchCriteria.SearchCriteriaType)
            {
                case SearchCriteriaType.QuestionName:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetQuestionListForQuestionName]";
                    // The name is passed through OcilHelper.ReplaceSqlChars before it becomes the
                    // @QuestionName parameter value.
                    cmd.Parameters.Add(new SqlParameter("@QuestionName", OcilHelper.ReplaceSqlChars(searchCriteria.Name)));              
                    break;
               
                default:
                    strError = "Invalid seach criteria received for question search";
                    Logger.Instance.Error(strError);
                    throw new Exception(strError);
                    
            }
        }

        public static QuestionList GetQuestionListOnOcilId(Criteria criteria) {
            return DataPortal.Fetch<QuestionList>(criteria);
        }

        /// <summary>
        /// Runs RAM.GetQuestionListOnOcilId for the ocilId field of the criteria.
        /// </summary>
        protected void DataPortal_Fetch(Criteria criteria) {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString())) {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionListOnOcilId", ctx.Connection)) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers a type from the value, and DbType is then set to Guid
                    // explicitly.
                    cmd.Parameters.AddWithValue("@ocilId", criteria.ocilId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Maps a question type to the XML element name that Import reads, e.g. OcilTypes.Choice
        /// gives "choice_question"; any value not listed returns an empty string.
        /// </summary>
        public string GetQuestionTypeName(OcilTypes QuestionType)
        {
            string QuestionTypeName = "";
            switch(QuestionType)
            {
                case OcilTypes.Boolean:
                    QuestionTypeName = "boolean_question";
                    break;
                case OcilTypes.Choice:
                    QuestionTypeName = "choice_question";
                    break;
                case OcilTypes.String:
                    QuestionTypeName = "string_question";
                    break;
                case OcilTypes.Numeric:
                    QuestionTypeName = "numeric_question";
                    break;
            }
            return QuestionTypeName;
        }
        /// <summary>
        /// Factory method. Loads a <see cref="QuestionList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="QuestionList"/> collection.</returns>
        /// 
        public static QuestionList GetQuestionListForQuestionnaire(string strQuestionnaireId) 
        {
            // A string argument routes to DataPortal_Fetch(string), which runs
            // RAM.GetQuestionListForQuestionnaireId.
            return DataPortal.Fetch<QuestionList>(strQuestionnaireId);
        }

        public static QuestionList GetQuestionList(Guid QuestionGuid)
        {
            // A Guid argument routes to DataPortal_Fetch(Guid), which runs
            // RAM.GetQuestionForQuestionGuid.
            return DataPortal.Fetch<QuestionList>(QuestionGuid);
        }

        /// <summary>
        /// Linear scan using ordinal, case-sensitive string equality; returns the first match, or
        /// logs an error and returns null when no question has the id.
        /// </summary>
        public Question GetQuestion(string strQuestionId)
        {
            foreach (Question question in this)
            {
                if (question.Id == strQuestionId)
                {
                    Logger.Instance.Write(LogMessageLevels.Debug, "Question id '{0}' found ", strQuestionId);
                    return question;
                }
             }
            Logger.Instance.Error("Question id '{0}' not found ", strQuestionId);
            return null;
        }

        public BooleanQuestion AddNewBooleanQuestion(string strQuestionText, string strReferenceId,
            Guid ocilGuid, string strQuestionId = null)
        {
            BooleanQuestion booleanQuestion = new BooleanQuestion();
            booleanQuestion.OcilId = ocilGuid;
            // When strQuestionId is null the question keeps the Id it has when Add runs.
            if (strQuestionId != null)
            {
                booleanQuestion.Id = strQuestionId;
            }
            // this will set the question id and insert a new row 
            this.Add(booleanQuestion);
            // Runs after Add, per the note above, so the question id is settled before the text
            // and test action are attached.
            booleanQuestion.AddQuestionText(strQuestionText, strReferenceId);
            booleanQuestion.AddTestAction();

            return booleanQuestion;
        }

        /// <summary>
        /// Same steps as AddNewBooleanQuestion, for a StringQuestion.
        /// </summary>
        public StringQuestion AddNewStringQuestion(string strQuestionText, string strReferenceId,
            Guid ocilGuid, string strQuestionId = null)
        {
            StringQuestion stringQuestion = new StringQuestion();
            stringQuestion.OcilId = ocilGuid; 
            if (strQuestionId != null)
            {
                stringQuestion.Id = strQuestionId;
            }
            // this will set the question id and insert a new row 
            this.Add(stringQuestion);
            stringQuestion.AddQuestionText(strQuestionText, strReferenceId);
            stringQuestion.AddTestAction();

            return stringQuestion;
        }
        /// <summary>
        /// Same steps as AddNewBooleanQuestion, for a NumericQuestion.
        /// </summary>
        public NumericQuestion AddNewNumericQuestion(string strQuestionText, string strReferenceId,
            Guid ocilGuid, string strQuestionId = null)
        {
            NumericQuestion numericQuestion = new NumericQuestion();
            numericQuestion.OcilId = ocilGuid;
            if (strQuestionId != null)
            {
                numericQuestion.Id = strQuestionId;
            }
            // this will set the question id and insert a new row 
            this.Add(numericQuestion);
            numericQuestion.AddQuestionText(strQuestionText, strReferenceId);
            numericQuestion.AddTestAction();

            return numericQuestion;
        }

        /// <summary>
        /// Same steps as AddNewBooleanQuestion, for a ChoiceQuestion.
        /// </summary>
        public ChoiceQuestion AddNewChoiceQuestion(string strQuestionText, string strReferenceId,
            Guid ocilGuid, string strQuestionId = null)
        {
            ChoiceQuestion choiceQuestion = new ChoiceQuestion();
            choiceQuestion.OcilId = ocilGuid;
            if (strQuestionId != null)
            {
                choiceQuestion.Id = strQuestionId;
            }
            // this will set the question id and insert a new row 
            this.Add(choiceQuestion);
            choiceQuestion.AddQuestionText(strQuestionText, strReferenceId);
            choiceQuestion.AddTestAction();

            return choiceQuestion;
        }

        protected void DataPortal_Fetch(string strQuestionnaireId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionListForQuestionnaireId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The questionnaire id string is passed as-is as the @QuestionnaireID value.
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireID", strQuestionnaireId));
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        protected void DataPortal_Fetch(Guid questionGuid)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionForQuestionGuid", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Every row the procedure returns becomes one item, so the list may hold zero,
                    // one or more questions.
                    cmd.Parameters.Add(new SqlParameter("@QuestionGuid", questionGuid));
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }

            }
        }

        /// <summary>
        /// Logs an error and returns early if the document has no "questions" element. Each
        /// question kind goes through its own ImportQuestion call, which builds and saves its own
        /// list, so one kind is written before the next is read.
        /// </summary>
        internal void Import(ImportParameter importData)
        {
            // (1) Get boolean question node in one xml doc and import child
            // (2) Go through the boolean question lists and insert question text, notes and 
            //     default answer (all loads

            XElement questions = importData.XMLDocumentHelper.GetElement("questions");
            if (questions == null)
            {
                Logger.Instance.Error("ocil import error: questions xml is null");
                return;
            }


            var booleanQuestions = importData.XMLDocumentHelper.GetElements(questions, "boolean_question");
            ImportQuestion(importData, booleanQuestions, OcilTypes.Boolean);

            var numericQuestions = importData.XMLDocumentHelper.GetElements(questions, "numeric_question");
            ImportQuestion(importData, numericQuestions, OcilTypes.Numeric);

            var stringQuestions = importData.XMLDocumentHelper.GetElements(questions, "string_question");
            ImportQuestion(importData, stringQuestions, OcilTypes.String);

            // Shared choice groups are saved here, before choice questions are imported, so their
            // groups exist before the question-to-group maps that reference them are saved.
            var choiceGroups = importData.XMLDocumentHelper.GetElements(questions, "choice_group");
            ImportChoiceGroups(importData, choiceGroups);

            var choiceQuestions = importData.XMLDocumentHelper.GetElements(questions, "choice_question");
            ImportQuestion(importData, choiceQuestions, OcilTypes.Choice);  
        }

        /// <summary>
        /// For each element, creates a typed question in a fresh list, reads id and revision,
        /// imports notes and the instruction at once, and sets type-specific defaults. Question
        /// texts and choice-group maps are held back. After the loop the list is saved, then the
        /// texts are imported, then each map list is saved.
        /// </summary>
        private void ImportQuestion(ImportParameter importData, IEnumerable<XElement> Questions, OcilTypes QuestionType)
        {
            if (Questions == null)
            {
                Logger.Instance.Error("ocil import error: Questions node is null");
                return;
            }
            // Map lists gathered from choice questions; none is saved until the questions
            // themselves are saved.
            List<QuestionChoiceGroupMapList> questChoiceGroupLst = new List<QuestionChoiceGroupMapList>();

            List<TempQuestionTextQuestion> qtQuestionGroup = new List<TempQuestionTextQuestion>();

            // A fresh list is used, so imported questions are not added to this instance.
            QuestionList questionList = NewQuestionList();
            foreach (XElement Question in Questions)
            {
                // AddQuesiton adds the subclass that matches QuestionType, and the casts in the
                // switch below rely on that.
                Alvovio.AM.Business.Question question = questionList.AddQuesiton(QuestionType);
                question.OcilId = importData.OcilId;
                // Starts as Guid.Empty; the instruction import below receives the question object.
                question.InstructionId = Guid.Empty;

                // id
                XAttribute attr = Question.Attribute("id");
                // The id attribute is optional; without it the question keeps the Id it was
                // created with.
                if (attr != null)
                {
                    question.Id = attr.Value;
                }

                // revision
                attr = Question.Attribute("revision");
                int revision;
                // The revision is left unchanged when the attribute is missing or not an integer,
                // e.g. "3" sets 3 but "3a" sets nothing.
                if (attr != null && Int32.TryParse(attr.Value, out revision))
                {
                    question.Revision = revision;
                }

                // notes               
                NotesList notesList = NotesList.NewNotesList();
                // Notes are imported now under question.Id, before the question list is saved.
                notesList.Import(importData, Question, question.Id);

                // collect question text for later bulk import. 
                TempQuestionTextQuestion tempQuestionText = new TempQuestionTextQuestion();
                // The element and id are captured now because the text is imported only after the
                // list is saved.
                tempQuestionText.Elt = Question;
                tempQuestionText.strQuesId = question.Id;
                qtQuestionGroup.Add(tempQuestionText);

                // instruction
                Instruction instruction = Instruction.NewInstruction();
                instruction.Import(importData, Question, question);

                // question specific            
                switch(QuestionType)
                {
                    case OcilTypes.Boolean:
                        // Type ids written here: 1 boolean, 2 choice, 3 numeric, 4 string.
                        question.TypeId = 1;

                        attr = Question.Attribute("default_answer");
                        if (attr != null)
                        {
                            BooleanQuestion boolQuestion = (BooleanQuestion)question;
                            // Only an exact, case-sensitive "true" gives true; "True" or "1" gives
                            // false.
                            int defaultAnswer = (string.Compare(attr.Value, "true") == 0)?1:0;
                            boolQuestion.BooleanDefaultAnswer = (defaultAnswer == 1);
                        }
                        attr = Question.Attribute("model");
                        // "MODEL_YES_NO" stores 1 and any other value stores 2; a missing
                        // attribute leaves the model unset.
                        if (attr != null)
                        {
                            ((BooleanQuestion)question).BooleanModelId = (string.Compare(attr.Value, "MODEL_YES_NO") == 0)?(byte)1 : (byte)2;
                        }
                        break;

                    case OcilTypes.Choice:
                        question.TypeId = 2;
                        // The referenced choice id is stored as the raw attribute text.
                        attr = Question.Attribute("default_answer_ref");
                        if (attr != null)
                        {
                            ((ChoiceQuestion)question).ChoiceDefaultAnswerId = attr.Value;
                        }
                        // choice group
                        QuestionChoiceGroupMapList tempQuestionChoiceMapList;
                        // Inline choice elements become a private group that is saved at once; the
                        // returned map list is kept only when ImportChoices added a map entry to
                        // it.
                        ImportChoices(importData, Question, question.Id, out tempQuestionChoiceMapList);
                        if (tempQuestionChoiceMapList.Count > 0)
                        {
                            questChoiceGroupLst.Add(tempQuestionChoiceMapList);
                        }

                        // Maps the question to shared groups named by choice_group_ref elements;
                        // this list is added even when it has no entries.
                        ImportChoiceGroupReference(importData, Question, question.Id, out tempQuestionChoiceMapList);
                        questChoiceGroupLst.Add(tempQuestionChoiceMapList);
                        break;

                    case OcilTypes.Numeric:
                        question.TypeId = 3;
                        XAttribute defaultAns = Question.Attribute("default_answer");
                        if (defaultAns != null)
                        {
                            decimal defaultDecAns;
                            // decimal.TryParse uses the current culture; text that does not parse
                            // leaves the default answer unset.
                            if (decimal.TryParse(defaultAns.Value, out defaultDecAns))
                            {
                                ((NumericQuestion)question).NumericDefaultAnswer = defaultDecAns;
                            }
                        }
                        break;
                    case OcilTypes.String:
                        question.TypeId = 4;
                        // The string default answer is copied verbatim from the attribute.
                        XAttribute defaultStrAns = Question.Attribute("default_answer");
                        if (defaultStrAns != null)
                        {
                            ((StringQuestion)question).StringDefaultAnswer = defaultStrAns.Value;
                        }
                        break;
                }
            }

            // question text
            questionList = questionList.Save();
            foreach (TempQuestionTextQuestion quesText in qtQuestionGroup)
            {
                QuestionTextList questionTextList = QuestionTextList.NewQuestionTextList();
                questionTextList.Import(importData, quesText.Elt, quesText.strQuesId);
            }
            qtQuestionGroup.Clear();
            // Map lists are saved last, after the questions and their texts.
            foreach (QuestionChoiceGroupMapList grpMap in questChoiceGroupLst)
            {
                grpMap.Save();
            }
        }

        /// <summary>
        /// Each known type gets its subclass added to this list and returned; any other value falls
        /// to base.AddNew(), CSLA's add-new path for the list.
        /// </summary>
        private Question AddQuesiton(OcilTypes QuestionType)
        {
            Question question = null;
            switch (QuestionType)
            {
                case OcilTypes.Boolean:
                    question = new BooleanQuestion();
                    this.Add(question);
                    return question;
                case OcilTypes.Choice:
                    question = new ChoiceQuestion();
                    this.Add(question);
                    return question;
                case OcilTypes.String:
                    question = new StringQuestion();
                    this.Add(question);
                    return question;
                case OcilTypes.Numeric:
                    question = new NumericQuestion();
                    this.Add(question);
                    return question;
                default:
                    return base.AddNew();
            }
        }
        /// <summary>
        /// Count() enumerates the groups; when there are none it logs a warning and returns. Each
        /// group is a shared group (IsOcilGroup true) tied to the import's ocil id.
        /// </summary>
        private void ImportChoiceGroups(ImportParameter importData, IEnumerable<XElement> ChoiceGroups)
        {
            if (ChoiceGroups.Count() == 0)
            {
                Logger.Instance.Warning("ocil import warning: Choice group is 0");
                return;
            }

            foreach (XElement ChoiceGroup in ChoiceGroups)
            {
                Alvovio.AM.Business.ChoiceGroup choiceGroup = Alvovio.AM.Business.ChoiceGroup.NewChoiceGroup();
                XAttribute attr = ChoiceGroup.Attribute("id");
                if (attr != null)
                {
                    choiceGroup.Id = attr.Value;
                }
                choiceGroup.IsOcilGroup = true;
                choiceGroup.OcilId = importData.OcilId;
                // The group is saved before its choices and its group-choice links.
                choiceGroup.Save();

                // import choice
                var choices = importData.XMLDocumentHelper.GetElements(ChoiceGroup, "choice");
                // With no choices the group stays saved with no members and the loop moves on.
                if (choices == null)
                {
                    Logger.Instance.Warning("ocil import warning: Choices node is null");
                    continue;
                }
                ChoiceList choiceList = ChoiceList.NewChoiceList();
                ChoiceGroupChoiceList choiceGroupChoiceList = ChoiceGroupChoiceList.NewChoiceGroupChoiceList();
                ImportChoice(choices, choiceGroup, choiceList, choiceGroupChoiceList);
                choiceList.Save();
                choiceGroupChoiceList.Save();
            }
        }

        /// <summary>
        /// Puts a choice question's inline choices into a new private group (IsOcilGroup false),
        /// saves the group, then the choices, then the links, and returns one map entry that links
        /// the question to that group.
        /// </summary>
        private void ImportChoices(ImportParameter importData, XElement ChoiceQuestionXML, string ChoiceQuestionId,
            out QuestionChoiceGroupMapList QuestionChoiceGrpMap)
        {
            // The out list is assigned first, so the caller gets a list even on the early return
            // below.
            QuestionChoiceGrpMap = QuestionChoiceGroupMapList.NewQuestionChoiceGroupMapList();

            var choices = importData.XMLDocumentHelper.GetElements(ChoiceQuestionXML,"choice");
            if (choices == null)
            {
                Logger.Instance.Warning("ocil import warning: Choices node is null");
                return;
            }

            // The group's Id is not read from XML; whatever Id NewChoiceGroup gives it is used for
            // the links and the map.
            ChoiceGroup choiceGroup = ChoiceGroup.NewChoiceGroup();
            choiceGroup.IsOcilGroup = false;
            choiceGroup.OcilId = importData.OcilId;

            ChoiceList choiceList = ChoiceList.NewChoiceList();

            ChoiceGroupChoiceList choiceGroupChoiceList = ChoiceGroupChoiceList.NewChoiceGroupChoiceList();

            ImportChoice(choices, choiceGroup, choiceList, choiceGroupChoiceList);

            choiceGroup.Save();
            choiceList.Save();
            choiceGroupChoiceList.Save();

            //question choice group map
            QuestionChoiceGroupMap questionChoiceGroupMap = QuestionChoiceGrpMap.AddNew();
            questionChoiceGroupMap.QuestionId = ChoiceQuestionId;
            questionChoiceGroupMap.ChoiceGroupId = choiceGroup.Id;
        }

        /// <summary>
        /// Creates one Choice and one group-choice link for each choice element; id and var_ref are
        /// optional attributes.
        /// </summary>
        private void ImportChoice(IEnumerable<XElement> Choices, ChoiceGroup choiceGroup,
            ChoiceList choiceList, ChoiceGroupChoiceList choiceGroupChoiceList)
        {
            foreach (XElement choice in Choices)
            {
                Choice choiceobj = choiceList.AddNew();

                XAttribute attr = choice.Attribute("id");
                if (attr != null)
                {
                    choiceobj.Id = attr.Value;
                }
                attr = choice.Attribute("var_ref");
                if (attr != null)
                {
                    choiceobj.VariableId = attr.Value;
                }
                // XElement.Value joins all descendant text, so whitespace-only text is not empty
                // and passes the check below.
                choiceobj.ChoiceText = choice.Value;
                if (string.IsNullOrEmpty(choiceobj.ChoiceText))
                {
                    string strError = string.Format("Text is not found for choice identifier {0}", choiceobj.Id);
                    Logger.Instance.Error(strError);
                    // The exception is not caught in this class, so Import stops at this point.
                    throw new Exception(strError);
                }

                // choice group
                ChoiceGroupChoice choiceGrpChoiceObj = choiceGroupChoiceList.AddNew();
                choiceGrpChoiceObj.ChoiceGroupId = choiceGroup.Id;
                choiceGrpChoiceObj.ChoiceId = choiceobj.Id;
                // UtcNow.ToString() uses the current culture's format; the two calls read the
                // clock separately.
                choiceGrpChoiceObj.CreatedDate = DateTime.UtcNow.ToString();
                choiceGrpChoiceObj.ModifiedDate = DateTime.UtcNow.ToString();
            }
        }
        
        /// <summary>
        /// Builds one map entry for each choice_group_ref element, taking the element's text as the
        /// group id. The out list is assigned first, and an empty question id logs an error and
        /// returns it empty.
        /// </summary>
        private void ImportChoiceGroupReference(ImportParameter importData, XElement ChoiceQuestionXML, string ChoiceQuestionId,
            out QuestionChoiceGroupMapList QuestionChoiceGrpMap)
        {
            QuestionChoiceGrpMap = QuestionChoiceGroupMapList.NewQuestionChoiceGroupMapList();
            var choiceGroups = importData.XMLDocumentHelper.GetElements(ChoiceQuestionXML, "choice_group_ref");
            if (choiceGroups == null)
            {
                Logger.Instance.Warning("ocil import warning: Choices group is null");
                return;
            }
            if ( string.IsNullOrEmpty(ChoiceQuestionId))
            {
                Logger.Instance.Error("ocil import error: Choice question id is null");
                return;
            }

            // question choice group map
            foreach (XElement choiceGroup in choiceGroups)
            {
                if (choiceGroup.Value == null)
                {
                    Logger.Instance.Error("ocil import error: ChoiceGroup reference is null for question: {0}", ChoiceQuestionId);
                    continue;
                }
                QuestionChoiceGroupMap questionChoiceGroupMap = QuestionChoiceGrpMap.AddNew();
                questionChoiceGroupMap.QuestionId = ChoiceQuestionId;
                questionChoiceGroupMap.ChoiceGroupId = choiceGroup.Value;
            }
        }

        /// <summary>
        /// Removes only the first question with a matching id. The break also keeps the foreach
        /// from resuming over a collection that was just changed.
        /// </summary>
        public void Remove(string id)
        {
            foreach (Question question in this)
            {
                if (question.Id == id)
                {
                    // For an item that is not new, CSLA keeps the removed item in DeletedList,
                    // which ContainsDeleted searches.
                    this.Remove(question);
                    break;
                }
            }
        }

        /// <summary>
        /// Checks live items only; removed items are checked by ContainsDeleted.
        /// </summary>
        public bool Contains(string id)
        {
            foreach (Question question in this)
            {
                if (question.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the items CSLA has marked for deletion and not yet saved.
        /// </summary>
        public bool ContainsDeleted(string id)
        {
            foreach (Question question in DeletedList)
            {
                if (question.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Factory Methods
        /// <summary>
        /// DataPortal.Create returns an empty list ready for new questions.
        /// </summary>
        public static QuestionList NewQuestionList()
        {
            return DataPortal.Create<QuestionList>();
        }
        /// <summary>
        /// Factory method. Loads a <see cref="QuestionList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="QuestionList"/> collection.</returns>
        /// 
        public static QuestionList GetQuestionList()
        {
            // With no argument, DataPortal routes to DataPortal_Fetch(), which runs
            // RAM.GetQuestionList.
            return DataPortal.Fetch<QuestionList>();
        }

        /// <summary>
        /// The constructor is private, so instances come only from the factory methods and the data
        /// portal; list-change events are paused while the flags are set and then put back.
        /// </summary>
        private QuestionList() {

            bool oldValue=this.RaiseListChangedEvents;
            this.RaiseListChangedEvents=false;
            this.AllowNew = true;
            this.AllowEdit = true;
            this.AllowRemove = true;
            this.RaiseListChangedEvents = oldValue;
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Loads a <see cref="QuestionList"/> collection from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Wraps the reader in CSLA's SafeDataReader and disposes it when Fetch finishes.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            bool oldValue = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;

            while (dr.Read())
            {
                // Each row read becomes one Question, appended in reader order.
                this.Add(Question.GetQuestion(dr));
            }

            this.RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// The authorization check runs before any connection is opened; Child_Update then saves
        /// the children inside the connection manager's scope.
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

        # region Criteria
        /// <summary>
        /// Criteria for instance level filtering
        /// </summary>
        /// 
        [Serializable]
        public class Criteria
        {
            public Guid ocilId;
        }
        #endregion

    }
}
