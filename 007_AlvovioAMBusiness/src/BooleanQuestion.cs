/*
 * Models a question answered yes/no or true/false. Each of the two answers maps to a condition
 * record that holds a severity and either a pass/fail result or a hop reference to a test action.
 * The when-true and when-false conditions are found in the inherited condition list through
 * GetConditionObject, which creates a FAIL condition and a matching test-action map entry when
 * none of that type exists. The two cached fields are then shared by the typed properties and by
 * the answer-text methods. Answer text is matched case-insensitively against True/Yes and
 * False/No. The chosen model decides which word pair is used for the default answer and when
 * copying severities.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Serialization;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class BooleanQuestion : Question
    {
        /// <summary>
        /// Cached condition for a true answer. The properties below fill it on first access, as do
        /// AddDefaultConditions and UpdateReferences, but getAnswerTextCondition returns it as it
        /// stands, even while still null.
        /// </summary>
        private Condition _whenTrueCondition;
        private Condition _whenFalseCondition;


        public BooleanQuestion()
        {
            // Every new instance starts with type Boolean and the Yes/No model, so Copy's fresh
            // instance has these before the source's values are copied over it.
            TypeId = Convert.ToByte(QuestionType.Boolean);
            SetModelYesNO();
        }
        public ConditionResult WhenTrue
        {
            get
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                // Reading needs ResultId to hold a value: once a hop reference has been set,
                // ResultId is null and Nullable.Value throws.
                return (ConditionResult)_whenTrueCondition.ResultId.Value;
            }
            set
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                // Setting a result clears the hop reference, so the condition carries a result or
                // a hop, not both.
                _whenTrueCondition.ResultId = (byte)value;
                _whenTrueCondition.TestActionRef = null;
            }
        }
        public ConditionResult WhenFalse
        {
            get
            {
                if (_whenFalseCondition == null)
                {
                    // Same lazy lookup as WhenTrue, applied to the false answer's condition.
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                return (ConditionResult)_whenFalseCondition.ResultId.Value;
            }
            set
            {
                if (_whenFalseCondition == null)
                {
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                _whenFalseCondition.ResultId = (byte)value;
                _whenFalseCondition.TestActionRef = null;
            }
        }
        public string WhenTrueTestActionRef
        {
            get
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                return _whenTrueCondition.TestActionRef;
            }
            set
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                // Setting a hop reference clears ResultId, the reverse of the WhenTrue setter, so
                // GetResult then reports FAIL for this answer.
                _whenTrueCondition.TestActionRef = value;
                _whenTrueCondition.ResultId = null;
            }
        }
        public string WhenFalseTestActionRef
        {
            get
            {
                if (_whenFalseCondition == null)
                {
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                return _whenFalseCondition.TestActionRef;
            }
            set
            {
                if (_whenFalseCondition == null)
                {
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                _whenFalseCondition.TestActionRef = value;
                _whenFalseCondition.ResultId = null;
            }
        }
        public short WhenTrueSeverity
        {
            get
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                return _whenTrueCondition.Severity;
            }
            set
            {
                if (_whenTrueCondition == null)
                {
                    _whenTrueCondition = GetConditionObject(Conditions.when_true);
                }
                // The short severity is stored as a byte, and the condition is then handed to the
                // base UpdateConditionResult.
                _whenTrueCondition.Severity = (byte)value;
                UpdateConditionResult(_whenTrueCondition);
            }
        }
        public short WhenFalseSeverity
        {
            get
            {
                if (_whenFalseCondition == null)
                {
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                return _whenFalseCondition.Severity;
            }
            set
            {
                if (_whenFalseCondition == null)
                {
                    _whenFalseCondition = GetConditionObject(Conditions.when_false);
                }
                _whenFalseCondition.Severity = (byte)value;
                UpdateConditionResult(_whenFalseCondition);
            }
        }

        protected virtual void SaveTestActionConditions()
        {
            {
                // Only checks that the test-action condition map list exists; a null list is
                // logged as an error and raised as an exception.
                if (_testActionConditionMapList == null)
                {
                    string errorMessage = "TestAction Condition List is empty";
                    Logger.Instance.Error(errorMessage);
                    throw new Exception(errorMessage);
                }
            }
        }
        public void ValidateResultId(ConditionResult resultType)
        {
        }
        /// <summary>
        /// Get Configured result for the given answer
        /// </summary>
        /// <param name="strAnswerText">Answer text</param>
        /// <returns>Result as ConditionResult.PASS,ConditionResult.FAIL</returns>
        public override ConditionResult GetResult(string strAnswerText)
        {
            // A matched condition whose ResultId is null because a hop was set instead reports
            // FAIL. Any text other than True/Yes/False/No also gives FAIL, so "maybe" is logged at
            // Info and yields FAIL.
            Condition con = getAnswerTextCondition(strAnswerText);
            if (con != null)
            {
                return (ConditionResult)(con.ResultId ?? (byte)ConditionResult.FAIL);
            }
            Logger.Instance.Write(LogMessageLevels.Info, "Invalid answer text '{0}' for Boolean question. Returning Default as 'FAIL'.", strAnswerText);
            return ConditionResult.FAIL;
        }
        /// <summary>
        /// Set result for given answer text.
        /// </summary>
        /// <param name="strAnswerText">Answer text</param>
        /// <param name="conditionResult">Condition Result</param>
        public override void SetResult(string strAnswerText, ConditionResult conditionResult)
        {
            Condition con = getAnswerTextCondition(strAnswerText);
            if (con != null)
            {
                // Only ResultId is written here; an unrecognised answer is logged and ignored
                // without throwing.
                con.ResultId = (byte)conditionResult;
                return;
            }
            Logger.Instance.Write(LogMessageLevels.Info, "Invalid answer text '{0}' for Boolean question. Cannot set result '{1}'.", strAnswerText, conditionResult);
        }

        public override short GetSeverity(string strAnswerText)
        {
            // Unrecognised answer text, or a condition field that has not yet been resolved,
            // yields severity 0.
            Condition con = getAnswerTextCondition(strAnswerText);

            if (con != null)
            {
                return con.Severity;
            }
            Logger.Instance.Write(LogMessageLevels.Info, "Severity : Invalid answer text '{0}' for Boolean question. Returning 0 severity.", strAnswerText);
            return 0;
        }

        public override void SetSeverity(string strAnswerText, short severity)
        {
            Condition con = getAnswerTextCondition(strAnswerText);
            if (con != null)
            {
                // Stored as a byte and passed to UpdateConditionResult. base.SetSeverity below
                // runs in every case, even when the answer text matched nothing here.
                con.Severity = (byte)severity;
                UpdateConditionResult(con);
            }
            else
            {
                Logger.Instance.Write(LogMessageLevels.Info, "Severity : Invalid answer text '{0}' for Boolean question. Cannot set severity.", strAnswerText);
            }
            base.SetSeverity(strAnswerText, severity);
        }

        public override void SetHopRef(string strAnswerText, string strHopRef)
        {
            // Clearing ResultId before storing the hop keeps this condition in hop mode.
            // base.SetHopRef is called whether or not the answer matched.
            Condition con = getAnswerTextCondition(strAnswerText);
            if (con != null)
            {
                con.ResultId = null;       // this will reset Verify setting
                con.TestActionRef = strHopRef;
            }
            else
            {
                Logger.Instance.Write(LogMessageLevels.Info, "SetHopRef : Invalid answer text '{0}' for Boolean question. Cannot set HopRef.", strAnswerText);
            }

            base.SetHopRef(strAnswerText, strHopRef);
        }
        private Condition getAnswerTextCondition(string strAnswerText)
        {
            // String.Compare with ignoreCase true, so "YES" and "true" both pick the true
            // condition. The fields are returned without loading, so null comes back until they
            // have been resolved.
            if (String.Compare(strAnswerText, "True", true) == 0 || String.Compare(strAnswerText, "Yes", true) == 0)
            {
                return _whenTrueCondition;
            }
            else if (String.Compare(strAnswerText, "False", true) == 0 || String.Compare(strAnswerText, "No", true) == 0)
            {
                return _whenFalseCondition;
            }
            else
            {
                return null;
            }
        }
        protected override void AddDefaultConditions()
        {
            // Resolves both conditions, creating either one that is missing from the condition
            // list together with its map entry.
            _whenTrueCondition = GetConditionObject(Conditions.when_true);
            _whenFalseCondition = GetConditionObject(Conditions.when_false);
        }
        protected override void UpdateReferences()
        {
            // Looks both conditions up again in the current condition list, so the cached fields
            // refer to that list's entries.
            _whenTrueCondition = GetConditionObject(Conditions.when_true);
            _whenFalseCondition = GetConditionObject(Conditions.when_false);
        }
        /// <summary>
        /// CSLA-registered nullable property. Null means no default answer, which
        /// GetBooleanDefaultAnswerBasedOnModel turns into an empty string.
        /// </summary>
        public static readonly PropertyInfo<bool?> BooleanDefaultAnswerProperty = RegisterProperty<bool?>(typeof(BooleanQuestion), new PropertyInfo<bool?>("Boolean Default Answer"));
        /// <summary>
        /// BooleanDefaultAnswer
        /// </summary>
        public bool? BooleanDefaultAnswer
        {
            get { return GetProperty(BooleanDefaultAnswerProperty); }
            set { SetProperty(BooleanDefaultAnswerProperty, value); }
        }

        /// <summary>
        /// Holds a Model value as a byte. Copy always reads .Value, so a null model id makes it
        /// throw; the default-answer method reads it only when a default exists.
        /// </summary>
        public static readonly PropertyInfo<byte?> BooleanModelIdProperty = RegisterProperty<byte?>(typeof(BooleanQuestion), new PropertyInfo<byte?>("Boolean Model Id"));
        /// <summary>
        /// BooleanModelId
        /// </summary>
        public byte? BooleanModelId
        {
            get { return GetProperty(BooleanModelIdProperty); }
            set { SetProperty(BooleanModelIdProperty, value); }
        }
        /// <summary>
        /// Used to set Yes/No as Model
        /// </summary>
        public void SetModelYesNO()
        {
            BooleanModelId = (byte)Model.MODEL_YES_NO;
        }

        /// <summary>
        /// Used to set TrueFalse Model
        /// </summary>
        public void SetModelTrueFalse()
        {
            BooleanModelId = (byte)Model.MODEL_TRUE_FALSE;
        }

        public string GetBooleanDefaultAnswerBasedOnModel()
        {
            string defaultAnswer = string.Empty;
            // The model id is read only after a default answer is known to exist. Example: model
            // MODEL_YES_NO with default false gives "No"; a model id matching neither case leaves
            // the empty string.
            if (!BooleanDefaultAnswer.HasValue)
            {
                return defaultAnswer;
            }
            switch ((Model)BooleanModelId.Value)
            {
                case Model.MODEL_TRUE_FALSE:
                    defaultAnswer = BooleanDefaultAnswer == true ? "True" : "False";
                    break;

                case Model.MODEL_YES_NO:
                    defaultAnswer = BooleanDefaultAnswer == true ? "Yes" : "No";
                    break;
            }
            return defaultAnswer;
        }

        protected override void AddBooleanModelId(SqlCommand cmd)
        {
            // A null property becomes DBNull.Value so the parameter goes to SQL as NULL, and the
            // DbType is set to Byte explicitly.
            cmd.Parameters.AddWithValue("@BooleanModelId", ReadProperty(BooleanModelIdProperty) == null ? DBNull.Value : (object)ReadProperty(BooleanModelIdProperty).Value).DbType = DbType.Byte;
        }
        protected override void AddBooleanDefaultAnswer(SqlCommand cmd)
        {
            // Same null-to-DBNull mapping as the model id, typed as Boolean.
            cmd.Parameters.AddWithValue("@BooleanDefaultAnswer", ReadProperty(BooleanDefaultAnswerProperty) == null ? DBNull.Value : (object)ReadProperty(BooleanDefaultAnswerProperty).Value).DbType = DbType.Boolean;
        }
        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            // LoadProperty stores the reader values without running business rules or marking the
            // object dirty. Each column value is cast straight to its nullable type.
            LoadProperty(BooleanDefaultAnswerProperty, (bool?)dr.GetValue("BooleanDefaultAnswer"));
            LoadProperty(BooleanModelIdProperty, (byte?)dr.GetValue("BooleanModelId"));     
        }
        protected override void SaveProperties()
        {
            base.SaveProperties();         
        }

        private void UpdateResult()
        {
            // Finds the smallest non-zero severity across all conditions, skipping zero as unset.
            // Example: severities 3, 0, 5 give 3.
            short severity = 0;
            foreach (Condition con in _conditionList)
            {
                if (con.Severity > 0)
                {
                    if (severity == 0)
                    {
                        severity = con.Severity;
                    }
                    else if (severity > con.Severity)
                    {
                        severity = con.Severity;
                    }
                }
            }

            // Conditions at that lowest severity become PASS and all others FAIL. With 3, 0, 5
            // only the first passes, and if every severity is 0 all become FAIL.
            foreach (Condition con in _conditionList)
            {
                if (con.Severity == severity && con.Severity != 0)
                {
                    con.ResultId = (byte)ConditionResult.PASS;
                }
                else
                {
                    con.ResultId = (byte)ConditionResult.FAIL;
                }
            }
        }
        /// <summary>
        /// This method will return test action and condition list
        /// </summary>
        /// <param name="type">Condition type</param>
        /// <returns>Condition</returns>
        private Condition GetConditionObject(Conditions type)
        {
            Condition condition = null;
            // Runs first, because the loop and the creation branch below then use _conditionList
            // and _testActionConditionMapList.
            GetTestActionMapList();
            foreach (Condition con in _conditionList)
            {
                // The first condition of the requested type is returned, so any later one of the
                // same type is never reached.
                if (con.ConditionTypeId == (byte)type)
                {
                    Logger.Instance.Write(LogMessageLevels.Debug, "Condition exist for {0}. question id", type, Id);
                    return con;
                }
            }
            if (condition == null)
            {
                Logger.Instance.Write(LogMessageLevels.Debug, "Condition not exist for {0}. Adding conidtion", type);
                // A missing condition is created with FAIL as its result and ParentConditionId set
                // to its own Id. It gets a map entry linking its Id to this question's
                // TestActionId, so the condition and its map are added together.
                condition = _conditionList.AddNew();
                condition.ResultId = (byte)ConditionResult.FAIL;
                condition.ConditionTypeId = (byte)type;
                condition.ParentConditionId = condition.Id;
                Logger.Instance.Write(LogMessageLevels.Debug, "Adding test action condition map");
                var testActionMap = _testActionConditionMapList.AddNew();
                testActionMap.ConditionId = condition.Id;
                testActionMap.TestActionId = this.TestActionId;
            }
            return condition;
        }

        public override void DeleteAnswer(string strAnswerText)
        {
            // Both conditions are removed whatever the answer text. The list is then saved and
            // reassigned, because CSLA Save returns the saved object.
            GetTestActionMapList();
            _conditionList.Remove(_whenTrueCondition);
            _conditionList.Remove(_whenFalseCondition);
            _conditionList = _conditionList.Save();
            base.DeleteAnswer(strAnswerText);
        }

        public override Question Copy(Question ques = null)
        {
            // A fresh instance is filled by base.Copy, after which the type, default answer and
            // model are copied onto it.
            BooleanQuestion question = new BooleanQuestion();
            BooleanQuestion copiedQ = (BooleanQuestion)base.Copy(question);
            copiedQ.TypeId = TypeId;
            copiedQ.BooleanDefaultAnswer = BooleanDefaultAnswer;
            copiedQ.BooleanModelId = BooleanModelId;
             // copy severity of true and false
            string whenTrue = "";
            string whenFalse = "";
            // Severities carry over through the model's own labels: for a Yes/No question, the Yes
            // and No severities are read here and set on the copy. A model matching neither case
            // leaves both labels empty, so this question returns 0 and the copy logs them as
            // invalid.
            switch ((Model)BooleanModelId.Value)
            {
                case Model.MODEL_TRUE_FALSE:
                    whenTrue = "True";
                    whenFalse = "False";
                    break;

                case Model.MODEL_YES_NO:
                    whenTrue = "Yes";
                    whenFalse = "No";
                    break;
            }
            copiedQ.SetSeverity(whenTrue, this.GetSeverity(whenTrue));
            copiedQ.SetSeverity(whenFalse, this.GetSeverity(whenFalse));
            return copiedQ;
        }
    }
}
