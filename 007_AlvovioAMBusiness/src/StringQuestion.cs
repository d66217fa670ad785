/*
 * Specializes Question for free-text answers by adding a default answer value and pattern
 * conditions. The default answer is loaded, reset and written to SQL through override hooks that
 * the base class calls. Conditions are built on _conditionList and _testActionConditionMapList,
 * which GetTestActionMapList fills. Each new condition is a PASS pattern condition that is its own
 * parent, and a new map entry ties it to this question's TestActionId. GetCondition and SetHopRef
 * find a condition by its id text and point it at another test action reference.
 */
using Csla;
using Csla.Data;
using System;
using Alvovio.Logging;
using System.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// StringQuestion Class
    /// </summary>
    [Serializable()]
    public class StringQuestion : Question
    {
        #region Variables
        //declare member
        public static readonly PropertyInfo<string> StringDefaultAnswerProperty = RegisterProperty<string>(typeof(StringQuestion), new PropertyInfo<string>("String Default Answer"));
        #endregion

        #region Constructor
        public StringQuestion()
        {
            // Marks the instance as a string question; Copy sets it again after the base copy.
            TypeId = (byte)QuestionType.String;
        }
        #endregion

        protected override void AddDefaultConditions()
        {
            Logger.Instance.Write(LogMessageLevels.Debug, "Condition not exist for {0}. Adding conidtion", new object[] { (byte)Conditions.when_pattern });
            // Fills the two lists that AddNew is called on below.
            GetTestActionMapList();

            // Add a default condition   
            Condition conditionChild = _conditionList.AddNew();
            conditionChild.ResultId = (byte)ConditionResult.PASS;
            conditionChild.ConditionTypeId = (byte)Conditions.when_pattern;
            conditionChild.PatternValue = "*";      // set a valid value
            // The condition is its own parent, and the map entry below ties it to this question's
            // test action.
            conditionChild.ParentConditionId = conditionChild.Id;

            // Create a TestActionConditionMap
            TestActionConditionMap testActionConditionMap = _testActionConditionMapList.AddNew();
            testActionConditionMap.ConditionId = conditionChild.Id;
            testActionConditionMap.TestActionId = this.TestActionId;
        }

        #region Properties
        public string StringDefaultAnswer
        {
            get { return GetProperty(StringDefaultAnswerProperty); }
            set { SetProperty(StringDefaultAnswerProperty, value); }
        }
        #endregion
        
        protected override void AddStringDefaultAnswer(SqlCommand cmd)
        {
            // A null or empty default answer is stored as NULL.
            cmd.Parameters.AddWithValue("@StringDefaultAnswer", string.IsNullOrEmpty(ReadProperty(StringDefaultAnswerProperty)) ? DBNull.Value : (object)ReadProperty(StringDefaultAnswerProperty)).DbType = DbType.String;
        }

        protected override void LoadDefaultProperties()
        {
            LoadProperty(StringDefaultAnswerProperty, null);
        }

        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            LoadProperty(StringDefaultAnswerProperty, !dr.IsDBNull("StringDefaultAnswer") ? dr.GetString("StringDefaultAnswer") : null);
        }

        public Condition Addpattern(string patternVal, byte severity)
        {
            // The lists are loaded lazily on first use; if loading still leaves either one null,
            // null is returned and nothing is added.
            if (_conditionList == null || _testActionConditionMapList == null)
                GetTestActionMapList();

            if (_conditionList == null || _testActionConditionMapList == null)
                return null;

            Condition conditionChild = _conditionList.AddNew();
            conditionChild.ResultId = (byte)ConditionResult.PASS;
            conditionChild.ConditionTypeId = (byte)Conditions.when_pattern;
            conditionChild.ParentConditionId = conditionChild.Id;
            // An empty patternVal leaves PatternValue at whatever AddNew gave it, unlike the "*"
            // set by AddDefaultConditions.
            if (!String.IsNullOrEmpty(patternVal))
                conditionChild.PatternValue = patternVal;
            conditionChild.Severity = severity;

            // Create a TestActionConditionMap
            TestActionConditionMap testActionConditionMap = _testActionConditionMapList.AddNew();
            testActionConditionMap.ConditionId = conditionChild.Id;
            testActionConditionMap.TestActionId = this.TestActionId;

            return conditionChild;
        }

        public Condition GetCondition(string strCondId)
        {
            foreach (Condition condObj in _conditionList)
            {
                // Compares the id text with each condition's Guid, ignoring case, so upper- and
                // lower-case GUID text both match; the first match wins, and null means none
                // matched.
                if (string.Compare(strCondId, condObj.Id.ToString(), true) == 0)
                {
                    return condObj;
                }
            }
            return null;
        }

        public override void SetHopRef(string strCondId, string strHopRef)
        {
            Condition condObj = GetCondition(strCondId);

            if (condObj != null)
            {
                // With the hop reference set, ResultId is cleared, so the condition carries
                // TestActionRef and no result id.
                condObj.ResultId = null;
                condObj.TestActionRef = strHopRef;
            }
            else
            {
                Logger.Instance.Write(LogMessageLevels.Warning, "SetHopRef : Invalid answer text '{0}' for String question. Cannot set HopRef.", new object[] { strCondId });
            }
            //below call is to trigger onqestionupdated event
            base.SetHopRef(strCondId, strHopRef);
        }
         
        public void UpdateConditionResult(Condition conditionObj)
        {
            base.UpdateConditionResult(conditionObj); 
        }



        public override Question Copy(Question ques = null)
        {
            var stringQues = new StringQuestion();
            // base.Copy fills the shared Question fields into the new instance; TypeId and the
            // default answer are then copied on top.
            StringQuestion q = (StringQuestion)base.Copy(stringQues);
            q.TypeId = TypeId;
            q.StringDefaultAnswer = StringDefaultAnswer;
            return q;
        }
    }
}
