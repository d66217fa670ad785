/*
 * Serializable template summary made of a Guid, display name and description, returned by the
 * invitation contract's template operations.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class InvitationTemplateData
    {
        public Guid ID = new Guid();
        public string DisplayName;
        public string Description; 
    }
}
