/*
 * Serializable pair of string identifiers, one for a question and one for a module.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class BasicQuestionIndentity
    {
        public string QuestionGuid;
        public string ModuleGuid;
    }
}
