/*
 * Pairs a success or failure ReturnType with a list of GUIDs.
 */
using System;
using System.Collections.Generic;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct DelegateReturnType
    {
        public ReturnType ReturnType;
        public List<Guid> SuccessDelegationList;

        /// <summary>
        /// Fills the embedded ReturnType field by field and creates the list;
        /// default(DelegateReturnType) leaves the list null.
        /// </summary>
        public DelegateReturnType(bool Successful, string Location = "", string Description = "")
        {
            this.ReturnType.IsSuccessful = Successful;
            this.ReturnType.Location = Location;
            this.ReturnType.Description = Description;
            SuccessDelegationList = new List<Guid>();
        }
    }
}
