/*
 * Serializable link between a module and a user, both held as strings.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class QuestionnairAudienceLink
    {
        public string ModuleGUID;
        public string UserGUID;
    }
}
