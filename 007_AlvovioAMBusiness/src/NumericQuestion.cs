/*
 * Numeric variant of Question. The constructor stamps the numeric type id, and the overrides add a
 * nullable decimal default answer. That default is written to a SQL command as
 * @NumericDefaultAnswer, loaded from the NumericDefaultAnswer column and carried over by Copy. The
 * class also supplies a default PASS condition of type when_equals.
 */
using Csla;
using Csla.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class NumericQuestion : Question
    {
        public static readonly PropertyInfo<decimal?> NumericDefaultAnswerProperty = RegisterProperty<decimal?>(typeof(NumericQuestion), new PropertyInfo<decimal?>("Numeric Model Id"));

        public NumericQuestion()
        {
            TypeId = Convert.ToByte(QuestionType.Numeric);
        } 

        /// <summary>
        /// Builds one PASS condition of type when_equals with EqualsValue 0, whose
        /// ParentConditionId is its own Id. It then adds a map entry linking that condition to this
        /// question's TestActionId. The condition is created first because the map entry needs its
        /// Id.
        /// </summary>
        protected override void AddDefaultConditions()
        {
            Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, "Condition not exist for {0}. Adding conidtion", Convert.ToByte(Conditions.when_equals));
            this.GetTestActionMapList();
            var newCondition = _conditionList.AddNew();
            newCondition.ResultId = (byte)ConditionResult.PASS;
            newCondition.ConditionTypeId = Convert.ToByte(Conditions.when_equals);
            newCondition.EqualsValue = 0;
            newCondition.ParentConditionId = newCondition.Id;

            var newTestActionCondition = _testActionConditionMapList.AddNew();
            newTestActionCondition.ConditionId = newCondition.Id;
            newTestActionCondition.TestActionId = this.TestActionId;
        }
      
        public decimal? NumericDefaultAnswer
        {
            get { return GetProperty<decimal?>(NumericDefaultAnswerProperty); }
            set { SetProperty<decimal?>(NumericDefaultAnswerProperty, value); }
        }


        #region Data Access

        protected override void AddNumericDefaultAnswer(SqlCommand cmd)
        {
            // A null default is sent as DBNull.Value, so the database receives SQL NULL; otherwise
            // the decimal value itself is sent.
            cmd.Parameters.AddWithValue("@NumericDefaultAnswer", (ReadProperty<decimal?>(NumericDefaultAnswerProperty) == null) ? DBNull.Value : (object)ReadProperty<decimal?>(NumericDefaultAnswerProperty).Value).DbType = DbType.Decimal;
        }

        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            LoadProperty<decimal?>(NumericDefaultAnswerProperty, (decimal?)dr.GetValue("NumericDefaultAnswer"));
        }

        /// <summary>
        /// base.Copy fills the shared fields into a fresh NumericQuestion. The type id and the
        /// numeric default are then copied on top.
        /// </summary>
        public override Question Copy(Question ques = null)
        {
            var newNumericQuestion = new NumericQuestion();
            NumericQuestion numQuestion = (NumericQuestion)base.Copy(newNumericQuestion);
            numQuestion.TypeId = TypeId;
            numQuestion.NumericDefaultAnswer = NumericDefaultAnswer;
            
            return numQuestion;
        }

        #endregion
    }
}
