namespace Alvovio.AM.Business.Utils.Unicode
{
    using System;
    using System.IO;
    
    /// <summary>
    /// Checks whether a file or stream is entirely valid UTF-8, rejecting overlongs, surrogates and
    /// code points above U+10FFFF.
    /// </summary>
    public class Utf8Checker : IUtf8Checker
    {
        public bool Check(string fileName)
        {
            using (BufferedStream bs = new BufferedStream(File.OpenRead(fileName)))
            {
                return this.IsUtf8(bs);
            }
        }

        /// <summary>
        /// Performs an in-depth check if the supplied stream contains a valid UTF8 encoded string.
        /// </summary>
        /// <param name="stream">The stream object to be checked. The current implementation will set the stream position to offset 0.</param>
        /// <returns>True if the stream contains valid UTF-8 data, otherwise false.</returns>
        public bool IsUtf8(System.IO.Stream stream)
        {
            // The whole content is read into a buffer that starts at 4 KB and doubles until the content fits.
            // If we see any character that is not Valid UTF-8 we return false.
            // If we see entire Content is valid UTF-8 we return true.
            int bufferLength = 4096;
            byte[] buffer;
            int lengthRead;

            while (true)
            {
                buffer = new byte[bufferLength];

                // Each pass rewinds and rereads from the start, so the stream must be seekable.
                stream.Seek(0, SeekOrigin.Begin);

                lengthRead = stream.Read(buffer, 0, bufferLength);
                // A short read means everything fit. For example, a 5000-byte file fills 4096,
                // then reads 5000 into 8192 and stops; a file of exactly 4096 bytes triggers one
                // more 8192 pass.
                if ( lengthRead < bufferLength )
                {
                    break;
                }

                buffer = null;
                bufferLength = bufferLength * 2;
            }

            return IsUtf8(buffer, lengthRead);
        }

        /// <summary>
        /// Performs an in-depth check if the supplied byte array contains a valid UTF8 encoded string. 
        /// </summary>
        /// <param name="buffer">The current buffer to be checked read for UTF-8 encoded contents.</param>
        /// <param name="length">Number of bytes contained in the buffer.</param>
        /// <returns>If successfull the function returns true, otherwise false.</returns>
        public static bool IsUtf8(byte[] buffer, int length)
        {
            // Holds the value of the tempPosition returned until reading all the bytes
            int position = 0;
            int tempPosition = 0;
            while (position < length)
            {
                if (!IsValid(buffer, position, length, ref tempPosition))
                {
                    return false;
                }

                // Each valid sequence advances position by its length, 1 to 4 bytes.
                position += tempPosition;
            }

            return true;
        }

        /// <summary>
        /// Check the validity of a given byte as per unicode/UTF-8 standards. 
        /// </summary>
        /// <param name="buffer">The current buffer to be checked read for UTF-8 encoded contents.</param>
        /// <param name="position">The position in the buffer where the read needs to happen.</param>
        /// <param name="length">Number of bytes contained in the buffer.</param>
        /// <param name="bytes">Returns the number of bytes that were successfully validated.</param>
        /// <returns>Returns true if the current byte is valid, otherwise false.</returns>
        public static bool IsValid(byte[] buffer, int position, int length, ref int bytes)
        {
            if ( length > buffer.Length )
            {
                throw new ArgumentException("Invalid length");
            }

            // A position at or past the end counts as valid with zero bytes consumed.
            if (position > length - 1)
            {
                bytes = 0;
                return true;
            }

            byte headerByte = buffer[position];

            // UTF-8 Mapping is as follows:
            //  1-byte sequence:
            //      First byte: 00 - 7F
            if (headerByte <= 0x7F)
            {
                bytes = 1;
                return true;                
            }

            // 2-byte sequence:
            //      First byte:  C2 - DF
            //      Second byte: 80 - BF
            if (headerByte >= 0xC2 && headerByte <= 0xDF)
            {
                if (position > length - 2)
                {
                    bytes = 0;
                    return false;
                }

                if ((buffer[position + 1] < 0x80) || buffer[position + 1] > 0xBF)
                {
                    bytes = 0;
                    return false;
                }
                
                bytes = 2;
                return true;
            }
            
            // 3-byte sequence:
            //      First byte:     E0
            //      Second byte: A0 - BF
            //      Third byte:  80 - BF
            if (headerByte == 0xE0)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }
                
                if ((buffer[position + 1] < 0xA0 || buffer[position + 1] > 0xBF) ||
                    (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF))
                {
                    bytes = 0;
                    return false; 
                }
                
                bytes = 3;
                return true;
            }

            //  3-byte sequence:
            //      First byte:  E1 - EF
            //      Second byte: 80 - BF (80 - 9F after ED, because ED A0 - BF encodes a surrogate)
            //      Third byte:  80 - BF
            if (headerByte >= 0xE1 && headerByte <= 0xEF)
            {
                if (position > length - 3)
                {
                    bytes = 0;
                    return false;
                }
                
                if ((buffer[position + 1] < 0x80 || buffer[position + 1] > (headerByte == 0xED ? 0x9F : 0xBF)) ||
                    (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF))
                {
                    bytes = 0;
                    return false; 
                }
                
                bytes = 3;
                return true;
            }

            // 4-byte sequence:
            //      First byte:  F0
            //      Second byte: 90 - BF
            //      Third byte:  80 - BF
            //      Fourth byte: 80 - BF
            if (headerByte == 0xF0)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                
                if ((buffer[position + 1] < 0x90 || buffer[position + 1] > 0xBF) ||
                    (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF) ||
                    (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF))
                {
                    bytes = 0;
                    return false; 
                }
                
                bytes = 4;
                return true;
            }

            //  4-byte sequence:
            //      First byte:  F4
            //      Second byte: 80 - 8F
            //      Third byte:  80 - BF
            //      Fourth byte: 80 - BF
            if (headerByte == 0xF4)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                
                if ((buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8F) ||
                    (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF) ||
                    (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF))
                {
                    bytes = 0;
                    return false; 
                }
                
                bytes = 4;
                return true;
            }
            
            //  4-byte sequence:
            //      First byte:  F1 - F3
            //      Second byte: 80 - BF
            //      Third byte:  80 - BF
            //      Fourth byte: 80 - BF
            if (headerByte >= 0xF1 && headerByte <= 0xF3)
            {
                if (position > length - 4)
                {
                    bytes = 0;
                    return false;
                }
                
                if ((buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF) ||
                    (buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF) ||
                    (buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF))
                {
                    bytes = 0;
                    return false; 
                }
                
                bytes = 4;
                return true;
            }

            // Any other lead byte fails: bare continuation bytes 80–BF, C0, C1 and F5–FF.
            return false;
        }
    }
}
