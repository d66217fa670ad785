/*
 * Defines serializable evidence filters: a name with several values, a single name-value pair, and
 * criteria combining pairs with a date range.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class EvidencePropertyValues
    {
        public string Name;
        public string[] Values;

        /// <summary>
        /// Values starts as an empty array rather than null, here and in the name-only constructor.
        /// </summary>
        public EvidencePropertyValues()
        {
            this.Name = string.Empty;
            this.Values = new string[] { };
        }

        public EvidencePropertyValues(string name)
        {
            this.Name = name;
            this.Values = new string[] { };
        }

        /// <summary>
        /// Stores the array as passed; a null argument leaves Values null.
        /// </summary>
        public EvidencePropertyValues(string name, string[] values)
        {
            this.Name = name;
            this.Values = values;
        }
    }

    [Serializable()]
    public class EvidenceProperty
    {
        public string Name;
        public string Value;

        public EvidenceProperty()
        {
        }

        public EvidenceProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }

    [Serializable()]
    public class EvidenceCriteria
    {
        public EvidenceProperty[] Properties;
        public DateTime StartDate;
        public DateTime EndDate;

        /// <summary>
        /// Properties stays null and both dates DateTime.MinValue until assigned.
        /// </summary>
        public EvidenceCriteria()
        {
        }
    }
}
