using System;
using System.Collections.Generic;
using System.Globalization;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// One answer given to a question of a result, for the answer report: the question and test
    /// action it belongs to, the answer, the correct values its rows carry, and the group and
    /// question texts added later. The rows of RAM.FetchQuestionsResultAnswers name the answer
    /// "Answer" and each correct value "CorrectValue"; these two column names are the database's
    /// and are not shown in the code.
    /// </summary>
    [Serializable]
    public class QuestionResultAnswerData
    {
        public string QuestionId { get; set; }
        public string TestActionId { get; set; }
        public byte TypeId { get; set; }
        public string Answer { get; set; }
        public List<string> CorrectValues { get; set; }
        public List<string> GroupTextList { get; set; }
        public List<string> QuestionTextList { get; set; }

        internal static QuestionResultAnswerData Read(SafeDataReader dr, CultureInfo culture)
        {
            var data = new QuestionResultAnswerData
            {
                QuestionId = dr.GetString("QuestionId"),
                TestActionId = dr.GetString("TestActionId"),
                TypeId = dr.GetByte("TypeId"),
                Answer = dr.GetString("Answer"),
                CorrectValues = new List<string>()
            };
            data.AddCorrectValue(dr.IsDBNull("CorrectValue") ? null : Convert.ToString(dr.GetValue("CorrectValue"), culture ?? CultureInfo.CurrentCulture));
            return data;
        }

        /// <summary>Takes a further correct choice of the same answer; false for a row of another answer.</summary>
        public bool SetCorrectBooleanValues(SafeDataReader dr)
        {
            return Merge(dr, dr.GetString("CorrectValue"));
        }

        /// <summary>Takes a further correct number of the same answer, written in the culture given.</summary>
        public bool SetCorrectNumericValues(SafeDataReader dr, CultureInfo culture)
        {
            return Merge(dr, dr.IsDBNull("CorrectValue") ? null : Convert.ToString(dr.GetValue("CorrectValue"), culture ?? CultureInfo.CurrentCulture));
        }

        public bool SetCorrectStringValues(SafeDataReader dr)
        {
            return Merge(dr, dr.GetString("CorrectValue"));
        }

        private bool Merge(SafeDataReader dr, string correctValue)
        {
            if (dr.GetString("Answer") != Answer)
                return false;
            AddCorrectValue(correctValue);
            return true;
        }

        private void AddCorrectValue(string correctValue)
        {
            if (!string.IsNullOrEmpty(correctValue) && !CorrectValues.Contains(correctValue))
                CorrectValues.Add(correctValue);
        }
    }

    /// <summary>
    /// The list child that carries one QuestionResultAnswerData read from a row.
    /// </summary>
    [Serializable]
    public class QuestionResultAnswerDataCSLA : BusinessBase<QuestionResultAnswerDataCSLA>
    {
        public QuestionResultAnswerData QuestionResultAnswerData { get; private set; }

        /// <summary>The culture name, or null for the current culture, is the one numbers are written in.</summary>
        public static QuestionResultAnswerDataCSLA GetQuestionResultAnswerData(SafeDataReader dr, string culture)
        {
            var item = new QuestionResultAnswerDataCSLA();
            item.QuestionResultAnswerData = QuestionResultAnswerData.Read(dr, culture == null ? null : new CultureInfo(culture));
            item.MarkOld();
            return item;
        }

        private QuestionResultAnswerDataCSLA()
        {
            MarkAsChild();
        }
    }
}
