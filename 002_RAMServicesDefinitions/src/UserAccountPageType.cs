/*
 * Carries one page of user accounts with paging counts, a percentage field, and a success flag and
 * description.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct UserAccountPageType
    {
        /// <summary>
        /// this() zeroes the paging fields first; Users starts as an empty array, though
        /// default(UserAccountPageType) leaves it null.
        /// </summary>
        public UserAccountPageType(bool IsSuccessful, string Description) : this()
        {
            this.IsSuccessful = IsSuccessful;
            this.Description = Description;
            this.Users = new UserAccountType[] { };
        }

        public bool IsSuccessful;

        public string Description;

        public int CurrentPage;

        public int RowsPerPage;

        public int TotalPages;

        public int TotalRows;

        public float Percent;

        public UserAccountType[] Users;
    }
}
