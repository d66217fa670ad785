using System.Xml.Linq;
using System.Collections.Generic;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// TestActionElementMap Class
    /// </summary>
    class TempTestActionElementMap
    {
        /// <summary>
        /// The test action that the elements below belong to.
        /// </summary>
        public TestAction ta;
        /// <summary>
        /// This may be a lazily evaluated sequence over the XML. It is re-enumerated each time it
        /// is read.
        /// </summary>
        public IEnumerable<XElement> elt;   // input(outcome) elements for given condition guid
    }
}
