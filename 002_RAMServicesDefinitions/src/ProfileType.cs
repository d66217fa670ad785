/*
 * Declares two serializable value types. The first is a profile of name, contact and address
 * strings keyed by a user Guid. The second is a section record of a section id and a parent
 * hierarchy, both strings. The profile is read and stored through the user service and embedded in
 * MainPageInfo and QuestionnaireType, while DelegateeData holds a list of section records.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct ProfileType
    {
        public Guid UserGUID;
        public string Title;
        public string First;
        public string Middle;
        public string Last;
        public string Suffix;
        public string SecondaryEmail;
        public string Phone;
        public string SecondaryPhone;
        public string Position;
        public string Address1;
        public string Address2;
        public string City;
        public string State;
        public string Country;
        public string Zipcode;
    }

    [Serializable()]
    public struct QuestionnaireSectionData
    {
        public string QuestionnaireSectionId;
        public string QuestionnaireParentHierarchy;
    }
}
