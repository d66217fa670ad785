/*
 * Reports success or failure with a location and description.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct ReturnType
    {
        /// <summary>
        /// Text arguments default to empty strings, but default(ReturnType) leaves both null.
        /// </summary>
        public ReturnType(bool Successful, string Location = "", string Description = "")
        {
            this.IsSuccessful = Successful;
            this.Location = Location;
            this.Description = Description;
        }

        public bool IsSuccessful;

        public string Location;

        public string Description;
    }
}
