/*
 * Holds the XML attribute names that the OCIL import and export code looks up by exact string, for
 * example ResultParser reading start_time and end_time from a result element; each is a
 * compile-time constant, so callers in other assemblies compile the text in and need rebuilding
 * after a change here.
 */
using System;

namespace Alvovio.AM.Business
{
    public class OcilAttributeConsts
    {
        public const string IDREF = "idref";//Attribute
        public const string REQUIRED = "required";//QuestionRef
        public const string ID = "id";//Ocil
        public const string REVISION = "revision";
        public const string QUESTION_REF = "question_ref";//Ocil
        public const string QUESTIONNAIRE_REF = "questionnaire_ref";//Questionnaire
        public const string VAR_REF = "var_ref"; //TestAction
        public const string INCLUSIVE = "inclusive"; //Attribute
        public const string IS_DONE = "is_done"; //QuestionResult
        public const string IS_REQUIRED = "is_required"; //QuestionResult
        public const string LANG = "lang"; //NaturalLanguageElementh
        public const string RESPONSE = "response"; //QuestionResult
        /// <summary>
        /// QUESTIONNAIRE_RESULT and RESULT hold the same text, so both read the one attribute named
        /// result; changing one of them does not change the other.
        /// </summary>
        public const string QUESTIONNAIRE_RESULT = "result"; //QuestionResult
        public const string CHOICE_REF = "choice_ref"; //QuestionResult
        public const string TEST_ACTION_REF = "test_action_ref"; //TestActionResult
        public const string RESULT = "result"; //TestActionResult
        public const string START_TIME = "start_time"; //Results
        public const string END_TIME = "end_time"; //Results
        public const string PERSISTENT = "persistent"; //RawResults
        public const string NEGATE = "negate"; //NumericTestActionElement
        public const string DATATYPE = "datatype"; //TestActionResult
    }
}
