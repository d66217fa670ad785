/*
 * Serializable question record with identifiers, text, module, description, weight, parent group,
 * creation details and its possible answers. Most fields are strings, the Guids and weight
 * included; only the creation date has its own type.
 */
using System;
using System.Collections.Generic;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class QuestionData
    {
        public string _questionGuid;
        public string _questionText;
        public string _moduleGuid;
        public string _module;
        public string _description;
        public string _weight;
        public string _parentGroup;
        public DateTime _createdDate;
        public string _createdBy;

        /// <summary>
        /// A class-typed list, so it is null until assigned.
        /// </summary>
        public List<Answer> _possibleAnswers;
    }
}
