/*
 * Carries one page of XMLR entries with paging counts, a percentage field, and a success flag and
 * description.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct XMLRPageType
    {
        /// <summary>
        /// this() zeroes every field first; XMLRInfoList then starts as an empty array rather than
        /// null.
        /// </summary>
        public XMLRPageType(bool IsSuccessful, string Description) : this()
        {
            this.IsSuccessful = IsSuccessful;
            this.Description = Description;
            this.XMLRInfoList = new XMLRType[] { };
        }

        public bool IsSuccessful;

        public string Description;

        public int CurrentPage;

        public int RowsPerPage;

        public int TotalPages;

        public int TotalRows;

        public float Percent;

        public XMLRType[] XMLRInfoList;
    }
}
