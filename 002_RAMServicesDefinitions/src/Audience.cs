/*
 * Serializable audience entry with its string identifiers, display name, email address and a flag
 * that marks groups.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class Audience
    {
        /// <summary>
        /// Kept as a string here, while AudienceType holds UserGUID as a Guid.
        /// </summary>
        public string UserGUID;
        public string SID;
        public string DN;
        public string DisplayName;
        public string EmailAddress;
        public bool IsGroup;
    }
}
