/*
 * Models a choice-type question whose answers are Choice objects, each tied to a when_choice
 * condition that holds its result and hop reference. The ChoiceList property loads lazily.
 * AddChoice builds four things around each new choice: a choice group, a group-to-choice link, a
 * question-to-group map and a condition mapped to the question's test action. The text-based
 * overrides for result, severity, hop and delete find the choice by exact text, log on a miss and
 * then defer to Question. SaveProperties persists the lazily created lists before the base save.
 */
namespace Alvovio.AM.Business
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Csla.Data;
    using System.Linq;
    using Alvovio.Logging;

    /// <summary>
    /// Choice Question class
    /// Implements the IQuestion interface
    /// </summary>
    [Serializable]
    public class ChoiceQuestion : Question
    {
        public static readonly Csla.PropertyInfo<string> ChoiceDefaultAnswerIdProperty =
            RegisterProperty<string>(typeof(ChoiceQuestion), new Csla.PropertyInfo<string>("Choice Default Answer Id"));

        public static readonly Csla.PropertyInfo<ChoiceList> ChoiceListProperty =
           RegisterProperty<ChoiceList>(typeof(ChoiceQuestion), new Csla.PropertyInfo<ChoiceList>("ChoiceList"));

        /// <summary>
        /// These are created by the first AddChoice call and shared by later calls on the same
        /// instance. When no choice has been added through this object they stay null, and
        /// SaveProperties skips them.
        /// </summary>
        private QuestionChoiceGroupMapList _questionChoiceGroupList = null;
        private ChoiceGroupChoiceList _choiceGroupChoiceList = null;
        private ChoiceGroup _choiceGroup = null;
        private ChoiceList _choiceList = null;

        public ChoiceQuestion()
        {
            this.TypeId = (byte)QuestionType.Choice;
        }

        /// <summary>
        /// Gets or sets the choice default answer id.
        /// </summary>
        /// <value>
        /// The choice default answer id.
        /// </value>
        public string ChoiceDefaultAnswerId
        {
            get { return this.GetProperty(ChoiceDefaultAnswerIdProperty); }
            set { this.SetProperty(ChoiceDefaultAnswerIdProperty, value); }
        }

        public ChoiceList ChoiceList
        {
            get
            {
                // The field check makes loading happen once per object. A new question gets an
                // empty list, while an existing one fetches its choices by Id and then attaches
                // their conditions. LoadProperty registers the field, so later reads return the
                // cached list.
                if (!this.FieldManager.FieldExists(ChoiceListProperty))
                {
                    if (this.IsNew)
                    {
                        this._choiceList = ChoiceList.NewChoiceList();
                    }
                    else
                    {
                        this._choiceList = ChoiceList.GetChoiceList(this.Id);
                        this.AssignChoiceConditions();
                    }

                    this.LoadProperty(ChoiceListProperty, this._choiceList);
                }

                return this._choiceList;
            }
        }

        public Choice AddChoice(string strChoice, string strChoiceId = null)
        {
            var newChoice = this.ChoiceList.AddNew();

            // A supplied id lets a copied choice keep the choice id it had in the source
            // questionnaire; otherwise the new item's own Id is kept.
            if (strChoiceId != null)
            {
                newChoice.Id = strChoiceId;
            }

            newChoice.ChoiceText = strChoice;

            // One choice group serves every choice added through this instance, so its Id is the
            // one written into each link row below.
            if (this._choiceGroup == null)
            {
                this._choiceGroup = ChoiceGroup.NewChoiceGroup();
                this._choiceGroup.IsOcilGroup = false;
            }

            if (strChoiceId != null)
            {
                // copy of choice with same choice id as original from source questionnaire
                this._choiceGroup.OcilId = this.OcilId;
            }

            if (this._choiceGroupChoiceList == null)
            {
                this._choiceGroupChoiceList = ChoiceGroupChoiceList.NewChoiceGroupChoiceList();
            }

            var groupChoice = this._choiceGroupChoiceList.AddNew();
            groupChoice.ChoiceGroupId = this._choiceGroup.Id;
            groupChoice.ChoiceId = newChoice.Id;
            groupChoice.CreatedDate = System.DateTime.UtcNow.ToString();
            groupChoice.ModifiedDate = System.DateTime.UtcNow.ToString();

            // The question-to-group map is created only with the first added choice, because all
            // choices share the one group.
            if (this._questionChoiceGroupList == null)
            {
                this._questionChoiceGroupList = QuestionChoiceGroupMapList.NewQuestionChoiceGroupMapList();
                var mapItem = this._questionChoiceGroupList.AddNew();
                mapItem.QuestionId = this.Id;
                mapItem.ChoiceGroupId = this._choiceGroup.Id;
            }

            Logger.Instance.Write(LogMessageLevels.Info, "Condition not exist for {0}. Adding conidtion", (byte)Conditions.when_choice);
            // GetTestActionMapList is called so that the inherited condition and mapping lists are
            // in place before new items are added to them.
            this.GetTestActionMapList();
            var choiceCondition = this._conditionList.AddNew();
            // Every new choice starts with a FAIL result and a when_choice condition whose parent
            // is itself. That condition is linked to the question's TestActionId through a new map
            // row and attached to the choice.
            choiceCondition.ResultId = (byte)ConditionResult.FAIL;
            choiceCondition.ConditionTypeId = (int)Conditions.when_choice;
            choiceCondition.ChoiceId = newChoice.Id;
            choiceCondition.ParentConditionId = choiceCondition.Id;

            var condTestActionMap = this._testActionConditionMapList.AddNew();
            condTestActionMap.ConditionId = choiceCondition.Id;
            condTestActionMap.TestActionId = this.TestActionId;

            newChoice.Condition = choiceCondition;

            return newChoice;
        }

        public Choice GetChoice(string choiceId)
        {
            foreach (var choice in this.ChoiceList)
            {
                if (choice.Id == choiceId)
                {
                    return choice;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the default answer text for the choices question.
        /// </summary>
        public string GetChoiceDefaultAnswerText()
        {
            // Returns an empty string both when no default is set and when the stored id matches
            // no choice.
            if (string.IsNullOrEmpty(this.ChoiceDefaultAnswerId))
            {
                return string.Empty;
            }

            var choiceDefaultAnswerText = string.Empty;
            foreach (var choice in this.ChoiceList)
            {
                if (this.ChoiceDefaultAnswerId == choice.Id)
                {
                    choiceDefaultAnswerText = choice.ChoiceText;
                    break;
                }
            }

            return choiceDefaultAnswerText;
        }

        /// <summary>
        /// Requires _choiceList to be loaded. Each choice receives the first condition whose
        /// ChoiceId matches, and a choice with no matching condition keeps its current Condition.
        /// </summary>
        private void AssignChoiceConditions()
        {
            this.GetTestActionMapList();
            foreach (var choice in this._choiceList)
            {
                foreach (var condition in this._conditionList)
                {
                    if (condition.ChoiceId == choice.Id)
                    {
                        choice.Condition = condition;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The comparison uses C# string equality, which is exact and case-sensitive. With
        /// duplicate texts the first choice in list order wins, so every text-based method below
        /// acts on that one choice.
        /// </summary>
        private Choice GetChoiceForChoiceText(string strChoiceText)
        {
            foreach (var choice in this.ChoiceList)
            {
                if (choice.ChoiceText == strChoiceText)
                {
                    return choice;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the result (PASS or FAIL) for the choices question from the ChoiceText
        /// </summary>
        /// <param name="strAnswerText"></param>
        /// <returns></returns>
        public override ConditionResult GetResult(string strAnswerText)
        {
            // An unknown answer text is logged and treated as FAIL rather than raising an error.
            Choice choice = this.GetChoiceForChoiceText(strAnswerText);
            if (choice != null)
            {
                return choice.Result;
            }
            else
            {
                Logger.Instance.Write(
                    LogMessageLevels.Error,
                    "Invalid chioce text '{0}' for Choice question. Returning Default as 'FAIL'.",
                    strAnswerText);

                return ConditionResult.FAIL;
            }
        }

        /// <summary>
        /// Sets the result (PASS or FAIL) to ChoiceText
        /// </summary>
        /// <param name="strAnswerText"></param>
        /// <param name="conditionResult"></param>
        public override void SetResult(string strAnswerText, ConditionResult conditionResult)
        {
            Choice choice = this.GetChoiceForChoiceText(strAnswerText);
            if (choice != null)
            {
                choice.Result = conditionResult;
            }
            else
            {
                Logger.Instance.Write(
                    LogMessageLevels.Error,
                    "Invalid choice text '{0}' for Choice question. Cannot set result '{1}'.",
                    strAnswerText,
                    conditionResult);
            }
        }

        /// <summary>
        /// Gets the severity to ChoiceText
        /// </summary>
        /// <param name="strAnswerText"></param>
        /// <returns></returns>
        public override short GetSeverity(string strAnswerText)
        {
            // An unknown answer text yields severity 0.
            Choice choice = this.GetChoiceForChoiceText(strAnswerText);
            if (choice != null)
            {
                return choice.Severity;
            }
            else
            {
                Logger.Instance.Write(
                    LogMessageLevels.Error,
                    "Severity : Invalid choice text '{0}' for Choice question. Returning 0 severity.",
                    strAnswerText);

                return 0;
            }
        }

        /// <summary>
        /// Sets the severity to ChoiceText
        /// </summary>
        /// <param name="strAnswerText"></param>
        /// <param name="severity"></param>
        public override void SetSeverity(string strAnswerText, short severity)
        {
            Choice choice = this.GetChoiceForChoiceText(strAnswerText);
            if (choice != null)
            {
                // After the severity changes, the choice's condition is passed to
                // UpdateConditionResult. The base SetSeverity runs whether or not a choice
                // matched.
                choice.Severity = severity;
                this.UpdateConditionResult(choice.Condition);
            }
            else
            {
                Logger.Instance.Write(
                    LogMessageLevels.Error,
                    "Severity : Invalid choice text '{0}' for Choice question. Cannot set severity.",
                    strAnswerText);
            }

            base.SetSeverity(strAnswerText, severity);
        }

        /// <summary>
        /// Deletes the answer.
        /// </summary>
        /// <param name="strAnswerText">The string answer text.</param>
        public override void DeleteAnswer(string strAnswerText)
        {
            // The choice is removed from the group link list only when that list was created in
            // this instance. It is then removed from ChoiceList by text, and the base class
            // handles the rest.
            var choice = GetChoiceForChoiceText(strAnswerText);
            if (choice != null && this._choiceGroupChoiceList != null)
            {
                this._choiceGroupChoiceList.Remove(choice);
            }

            this.ChoiceList.RemoveItem(strAnswerText);
            base.DeleteAnswer(strAnswerText);
        }

        /// <summary>
        /// Set HopRef of Choice Question. HopRef is saved as TestActionRef for the Choice condition
        /// </summary>
        /// <param name="strAnswerText">Answer text</param>
        /// <param name="strHopRef">hop ref in TestACtionRef format</param>
        public override void SetHopRef(string strAnswerText, string strHopRef)
        {
            Choice choice = this.GetChoiceForChoiceText(strAnswerText);
            if (choice != null)
            {
                // set hop reference for condition
                choice.Condition.ResultId = null;
                choice.Condition.TestActionRef = strHopRef;
            }
            else
            {
                Logger.Instance.Write(
                    LogMessageLevels.Error,
                    "SetHopRef : Invalid answer text '{0}' for Choice question. Cannot set HopRef.",
                    strAnswerText);
            }

            base.SetHopRef(strAnswerText, strHopRef);
        }

        protected override void AddChoiceDefaultAnswerId(SqlCommand cmd)
        {
            // ReadProperty reads the value without CSLA's property authorization checks, and a
            // null or empty id is sent as DBNull.
            cmd.Parameters.AddWithValue(
                "@ChoiceDefaultAnswerId",
                !string.IsNullOrEmpty(this.ReadProperty(ChoiceDefaultAnswerIdProperty)) ? (object)this.ReadProperty(ChoiceDefaultAnswerIdProperty) : DBNull.Value).DbType = DbType.String;
        }

        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            // A database null is loaded as null rather than as the empty string
            // SafeDataReader.GetString would return.
            this.LoadProperty(
                ChoiceDefaultAnswerIdProperty,
                !dr.IsDBNull("ChoiceDefaultAnswerId") ? dr.GetString("ChoiceDefaultAnswerId") : null);
        }

        protected override void UpdateReferences()
        {
            this.AssignChoiceConditions();
        }

        protected override void SaveProperties()
        {
            // Each CSLA Save returns the saved object, so the result replaces the field. Choices
            // and the group are saved before the link lists that carry their Ids, and the base
            // save runs last.
            if (this._choiceList != null)
            {
                this._choiceList = this._choiceList.Save();
            }

            if (this._choiceGroup != null)
            {
                this._choiceGroup = this._choiceGroup.Save();
            }

            if (this._choiceGroupChoiceList != null)
            {
                this._choiceGroupChoiceList = this._choiceGroupChoiceList.Save();
            }

            if (this._questionChoiceGroupList != null)
            {
                this._questionChoiceGroupList = this._questionChoiceGroupList.Save();
            }

            base.SaveProperties();
        }

        public override Question Copy(Question ques = null)
        {
            var newChoiceQuestion = new ChoiceQuestion();
            var newQuestion = (ChoiceQuestion)base.Copy(newChoiceQuestion);
            newQuestion.TypeId = this.TypeId;
            newQuestion.ChoiceDefaultAnswerId = this.ChoiceDefaultAnswerId;
            Choice newChoice;

            // Create choice list
            foreach (Choice currentChoice in this.ChoiceList)
            {
                // Choices are re-created by text through AddChoice, so the copy gets new choice
                // ids, a new group and new conditions. For example, source choices Yes (id A, the
                // default) and No (id B) become Yes (A') and No (B'), and the default answer id is
                // rewritten from A to A'.
                newChoice = newQuestion.AddChoice(currentChoice.ChoiceText);
                if (this.ChoiceDefaultAnswerId == currentChoice.Id)
                {
                    newQuestion.ChoiceDefaultAnswerId = newChoice.Id;
                }

                // Severity is copied by text, so with duplicate choice texts only the first
                // matching choice in the copy receives it.
                newQuestion.SetSeverity(currentChoice.ChoiceText, currentChoice.Severity);
            }

            return newQuestion;
        }
    }
}
