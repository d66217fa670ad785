/*
 * A plain id and version pair with no serialization attributes.
 */
using System;

namespace Alvovio.AM.Business.DTO
{
    public class DocumentInfo
    {
        public Guid ID { get; set; }

        public string Version { get; set; }
    }
}
