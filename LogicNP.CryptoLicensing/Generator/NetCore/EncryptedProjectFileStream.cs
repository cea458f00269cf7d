using System;
using System.IO;
using System.ComponentModel;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class EncryptedProjectFileStream : FileStream
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.IO.FileStream"/> class with the specified path, creation mode, read/write and sharing permission.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current <see cref="T:System.IO.FileStream"/> object will encapsulate.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <param name="access">A constant that determines how the file can be accessed by the <see cref="T:System.IO.FileStream"/> object. This also determines the values returned by the <see cref="P:System.IO.FileStream.CanRead"/> and <see cref="P:System.IO.FileStream.CanWrite"/> properties of the <see cref="T:System.IO.FileStream"/> object. <see cref="P:System.IO.FileStream.CanSeek"/> is <see langword="true"/> if path specifies a disk file.</param>
        /// <param name="share">A constant that determines how the file will be shared by processes.</param>
        internal EncryptedProjectFileStream(String path, FileMode mode, FileAccess access, FileShare share)
            : base(path, mode, access, share)
        {
        }

        /// <summary>
        /// Reads a block of bytes from the stream and writes the data in a given buffer.
        /// </summary>
        /// <returns>
        /// The total number of bytes read into the buffer. This might be less  than the number of bytes requested if that number of bytes are not  currently available, or zero if the end of the stream is reached.
        /// </returns>
        /// <param name="array">When this method returns, contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the characters read from the current source.  </param><param name="offset">The byte offset in <paramref name="array"/> at which to begin writing. </param><param name="count">The maximum number of bytes to be read from the current source. </param>
        public override int Read(byte[] array, int offset, int count)
        {
            int retValue = base.Read(array, offset, count);
            for (int i = 0; i < count; i++)
            {
                array[offset + i] = (byte)~array[offset + i];
            }
            return (retValue);
        }
        /// <summary>
        /// Writes a block of bytes to this stream using data from a buffer.
        /// </summary>
        /// <param name="array">The byte array from which to write bytes to this stream. </param><param name="offset">The starting offset in <paramref name="array"/> at which to begin writing bytes to this stream. </param><param name="count">The maximum number of bytes to write. </param>
        public override void Write(byte[] array, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                array[offset + i] = (byte)~array[offset + i];
            }
            base.Write(array, offset, count);
        }
    }
}
