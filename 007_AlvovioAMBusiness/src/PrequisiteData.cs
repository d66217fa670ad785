/*
 * Plain data holder with the same values as Prerequisite except the parent document or assessment
 * id, and with no change tracking or database access.
 */
namespace Alvovio.AM.Business
{
    using System;

    public class PrequisiteData
    {
        public byte Type { get; set; }
        public string ReferenceValue { get; set; }
        public string InternalName { get; set; }
        public string AttachmentName { get; set; }
        public string AttachmentSize { get; set; }
        public string DisplayName { get; set; }
        public bool CertificateRequired { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
