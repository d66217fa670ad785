/*
 * Records a file's trimmed path, extension and size in kilobytes, leaving defaults when the path
 * is null or no file exists.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct FileInfoType
    {
        public FileInfoType(string FullPath) : this()
        {
            if (FullPath != null && System.IO.File.Exists(FullPath))
            {
                this.FullPath = FullPath.Trim();
                this.Type = System.IO.Path.GetExtension(FullPath);
                // Rounds ties to even: 1536 bytes is 1.5 and gives 2, and 2560 bytes is 2.5 and
                // also gives 2.
                this.FileSizeKB = checked((long)Math.Round(new System.IO.FileInfo(FullPath).Length / 1024.0));
            }
        }

        public string FullPath;

        public long FileSizeKB;

        public string Type;
    }
}
