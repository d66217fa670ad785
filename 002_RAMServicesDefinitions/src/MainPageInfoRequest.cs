/*
 * Carries two counts, for logs and XMLR items, both zero by default.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public class MainPageInfoRequest
    {
        public int LogCount;
        public int XMLRCount;
    }
}
