/*
 * Holds one search term: a name, an operation and a criteria type, fixed by the constructor, plus
 * a document count.
 */
using System;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class SearchCriteria
    {
        string name;
        SearhOperation searchOperand;
        SearchCriteriaType searchCriteriaType;

        public string Name
        {
            get { return name; }
        }

        public SearhOperation SearchOperand
        {
            get { return searchOperand; }
        }

        public SearchCriteriaType SearchCriteriaType
        {
            get { return searchCriteriaType; }
        }

        /// <summary>
        /// Unlike the other three values, this count can be changed after construction; it is 1
        /// when the constructor argument is omitted.
        /// </summary>
        public int DocumentCount
        {
            get;
            set;
        }

        public SearchCriteria(string name, SearhOperation searchOperand, SearchCriteriaType searchCriteriaType, int documentCount = 1)
        {
            this.name = name;
            this.searchOperand = searchOperand;
            this.searchCriteriaType = searchCriteriaType;
            this.DocumentCount = documentCount;
        }
    }
}
