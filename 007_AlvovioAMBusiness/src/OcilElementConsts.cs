/*
 * Collects the XML element names, and a few fixed values, that the OCIL import and export code
 * matches by exact string; ResultParser, for instance, joins TITLE to the OCIL namespace to find a
 * result's title. The first group follows the OCIL document vocabulary, while the region near the
 * end holds keywords for the application's own import and export format, such as weight systems
 * and question types. The values are const, so callers in other assemblies compile the text in and
 * must be rebuilt to see a change.
 */
namespace Alvovio.AM.Business
{
    public class OcilElementConsts
    {
        /// <summary>
        /// ARTIFACT_REFS and ARTIFACT_REF differ only by the plural, a pairing that recurs for test
        /// actions, results, questions and artifacts, so an exact lookup for one level never
        /// matches the other.
        /// </summary>
        public const string ARTIFACT_REFS = "artifact_refs";
        public const string ARTIFACT_REF = "artifact_ref";
        /// <summary>
        /// Four test action element names, one per question kind, matching the four question names
        /// BOOLEAN_QUESTION through CHOICE_QUESTION further down.
        /// </summary>
        public const string NUMERIC_QUESTION_TEST_ACTION = "numeric_question_test_action";
        public const string BOOLEAN_QUESTION_TEST_ACTION = "boolean_question_test_action";
        public const string STRING_QUESTION_TEST_ACTION = "string_question_test_action";
        public const string CHOICE_QUESTION_TEST_ACTION = "choice_question_test_action";
        public const string TEST_ACTIONS = "test_actions";
        public const string TEST_ACTION = "test_action";
        /// <summary>
        /// ResultParser.Parse joins TITLE to the OCIL namespace to find a result's title element.
        /// </summary>
        public const string TITLE = "title";
        public const string NOTES = "notes";
        public const string TEST_ACTION_REF = "test_action_ref";
        public const string VALUE = "value";
        public const string DEFAULT_VALUE = "default_value";
        /// <summary>
        /// The when_* names give one element name per outcome a test action can react to, from true
        /// and false through not-applicable and error, then equals, range, pattern and choice
        /// matches.
        /// </summary>
        public const string WHEN_TRUE = "when_true";
        public const string WHEN_FALSE = "when_false";
        public const string WHEN_UNKNOWN = "when_unknown";
        public const string WHEN_NOT_TESTED = "when_not_tested";
        public const string WHEN_NOT_APPLICABLE = "when_not_applicable";
        public const string WHEN_ERROR = "when_error";
        public const string WHEN_EQUALS = "when_equals";
        public const string WHEN_RANGE = "when_range";
        public const string WHEN_PATTERN = "when_pattern";
        public const string WHEN_CHOICE = "when_choice";
        public const string RANGE = "range";
        public const string MIN = "min";
        public const string MAX = "max";
        public const string AUTHOR = "author";
        public const string NAME = "name";
        public const string DESCRIPTION = "description";
        public const string NOTICE = "notice";
        public const string DOCUMENT = "document";
        public const string SET = "set";
        public const string VARIABLES = "variables";
        public const string QUESTIONNAIRE = "questionnaire";
        public const string QUESTIONNAIRES = "questionnaires";
        public const string ACTIONS = "actions";
        public const string REFERENCES = "references";
        public const string REFERENCE = "reference";
        public const string INSTRUCTIONS = "instructions";
        public const string STEP = "step";
        public const string QUESTION_TEXT = "question_text";
        public const string SUB = "sub";
        public const string PATTERN = "pattern";
        public const string CHOICE_REF = "choice_ref";
        public const string RESULTS = "results";
        public const string RESULT = "result";
        public const string ARTIFACT_RESULTS = "artifact_results";
        public const string ARTIFACT_RESULT = "artifact_result";
        public const string TEST_ACTION_RESULTS = "test_action_results";
        public const string TEST_ACTION_RESULT = "test_action_result";
        public const string SUBMITTER = "submitter";
        public const string QUESTION_RESULTS = "question_results";
        public const string QUESTION_RESULT = "question_result";
        public const string QUESTIONNAIRE_RESULTS = "questionnaire_results";
        public const string QUESTIONNAIRE_RESULT = "questionnaire_result";
        public const string BOOLEAN_QUESTION_RESULT = "boolean_question_result";
        public const string CHOICE_QUESTION_RESULT = "choice_question_result";
        public const string NUMERIC_QUESTION_RESULT = "numeric_question_result";
        public const string STRING_QUESTION_RESULT = "string_question_result";
        public const string ANSWER = "answer";
        public const string TIMESTAMP = "timestamp";
        public const string REFERENCE_ARTIFACT_VALUE = "reference_artifact_value";
        public const string BINARY_ARTIFACT_VALUE = "binary_artifact_value";
        public const string TEXT_ARTIFACT_VALUE = "text_artifact_value";
        public const string MIME_TYPE = "mime_type";
        public const string HREF = "href";
        public const string PROVIDER = "provider";
        public const string DATA = "data";
        public const string GENERATOR = "generator";

        /// <summary>
        /// PRODUCT_NAME, PRODUCT_VERSION and SCHEMA_VERSION hold underscored names, while
        /// PRODUCTNAME, PRODUCTVERSION and SCHEMAVERSION below hold different values, so the two
        /// sets are not aliases of each other.
        /// </summary>
        public const string PRODUCT_NAME = "product_name";
        public const string PRODUCT_VERSION = "product_version";
        public const string SCHEMA_VERSION = "schema_version";
        /// <summary>
        /// ORGANIZATION and ORGNIZATION hold the identical string, so either one matches the same
        /// element at runtime.
        /// </summary>
        public const string ORGANIZATION = "organization"; // defined in the doc
        public const string ORGNIZATION = "organization"; // defined in alvovio assessment
        public const string POSITION = "position";
        public const string EMAIL = "email";
        public const string ADDITIONAL_DATA = "additional_data";
        public const string BOOLEAN_QUESTION = "boolean_question";
        public const string NUMERIC_QUESTION = "numeric_question";
        public const string STRING_QUESTION = "string_question";
        public const string CHOICE_QUESTION = "choice_question";
        public const string CHOICE_GROUP = "choice_group";
        public const string QUESTIONS = "questions";
        public const string CHOICE = "choice";
        public const string CHOICE_GROUP_REF = "choice_group_ref";
        public const string ARTIFACTS = "artifacts";
        public const string ARTIFACT = "artifact";

        #region CCS Specific keywords for Import and Export
        /// <summary>
        /// TRUE, FALSE, YES and NO are capitalised while most other values are lower case, so an
        /// ordinal comparison against lower-case text does not match them.
        /// </summary>
        public const string TRUE = "True";
        public const string FALSE = "False";
        public const string YES = "Yes";
        public const string NO = "No";
        /// <summary>
        /// PRODUCTNAME and SCHEMAVERSION are fixed values rather than element names, whereas
        /// PRODUCTVERSION beside them holds the name version.
        /// </summary>
        public const string PRODUCTNAME = "CCS Assessment Manager 11.0";
        public const string SCHEMAVERSION = "2.0";
        public const string PRODUCTVERSION = "version";
        public const string CREATED = "created";
        public const string GUID = "guid";
        public const string CREATEDBY = "createdby";
        public const string MODIFIEDBY = "modifiedby";
        public const string PREFIX = "prefix";
        public const string GROUPNOTES = "groupnotes";
        public const string TEXT = "text";
        public const string GROUP = "group";
        public const string QUESTION = "question";
        public const string QTYPE = "qtype";
        public const string HELPTEXT = "helptext";
        public const string USERNOTES = "usernotes";
        public const string NEXTHOP = "nexthop";
        /// <summary>
        /// YESNO through FALSETRUE are four distinct strings, each joining two answer words in a
        /// set order, so yesno and noyes never compare equal.
        /// </summary>
        public const string YESNO = "yesno";
        public const string NOYES = "noyes";
        public const string TRUEFALSE = "truefalse";
        public const string FALSETRUE = "falsetrue";
        /// <summary>
        /// The qtype values are digit strings, not numbers, so they must be compared as text.
        /// </summary>
        public const string QTYPEONE = "1";
        public const string QTYPETWO = "2";
        public const string QTYPETHREE = "3";
        public const string QTYPEFOUR = "4";
        /// <summary>
        /// WEIGHTTYPENAME and WEIGHTNAME both equal NAME's string, and WEIGHTDESCRIPTION and
        /// WEIGHTVALUE equal DESCRIPTION and VALUE, so these are aliases that read the same text.
        /// </summary>
        public const string WEIGHTSYSTEMS = "weightsystems";
        public const string WEIGHTTYPE = "weighttype";
        public const string WEIGHTTYPENAME = "name";
        /// <summary>
        /// IMPORTANCE and SEVERITY begin with a capital letter, unlike the keywords around them, so
        /// exact comparisons must keep that case.
        /// </summary>
        public const string IMPORTANCE = "Importance";
        public const string SEVERITY = "Severity";
        public const string WEIGHT = "weight";
        public const string WEIGHTNAME = "name";
        public const string WEIGHTDESCRIPTION = "description";
        public const string WEIGHTCOLOR = "color";
        public const string WEIGHTFORECOLOR = "forecolor";
        public const string WEIGHTVALUE = "value";

        #endregion
    }
}
