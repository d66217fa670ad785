/*
 * An ArgumentException signalling a missing questionnaire. The two-argument constructor fills
 * Message and ParamName through the base class.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Exceptions
{
    public class QuestionnaireNotFoundException : System.ArgumentException
    {
        public QuestionnaireNotFoundException () { }
        public QuestionnaireNotFoundException(String message, String parameter)
            : base(message, parameter) { }
    }
}
