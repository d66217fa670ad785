using System.IO;


namespace Alvovio.AM.Business.Utils.Unicode
{
    /// <remarks>IUtf8Checker</remarks>
    public interface IUtf8Checker 
    {
        /// <summary>
        /// This method checks given utf8 file for invalid utf-8 and BOM.
        /// At first BOM is checked and if it exists given file is recognized as utf8
        /// otherwise regular internal algorythm is used.
        /// </summary>
        /// <param name="fileName">Full path to file name</param>
        /// <returns>True if incoming file is UTF-8 and False otherwise 
        /// (exception is thrown if file was not found)
        /// </returns>
        /// <remarks>IUtf8Checker</remarks>
        bool Check(string fileName);


        /// <summary>
        /// This method checks if incoming stream is UTF-8 stream.
        /// BOM signature is also checked.
        /// Special case is empty file - empty file is considered as UTF-8 one.
        /// You can use MemoryStream as incoming param.
        /// </summary>
        /// <param name="stream">Can't be null and must be readable and seekable.</param>
        /// <returns>True if incoming stream is UTF-8 encoded.</returns>
        /// <remarks>IUtf8Checker</remarks>
        bool IsUtf8(Stream stream);
    }
}
