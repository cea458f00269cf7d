using System.IO;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// The encrypted project format over a stream: every byte read or written is inverted,
	/// as EncryptedProjectFileStream does for a project file. Closing it flushes, and leaves the stream open.
	/// </summary>
	internal sealed class EncryptedProjectStream : Stream
	{
		private Stream innerStream;

		internal EncryptedProjectStream(Stream stream)
		{
			innerStream = stream;
		}

		public override bool CanRead
		{
			get { return innerStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return innerStream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return innerStream.CanWrite; }
		}

		public override long Length
		{
			get { return innerStream.Length; }
		}

		public override long Position
		{
			get { return innerStream.Position; }
			set { innerStream.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = innerStream.Read(buffer, offset, count);
			for (int i = 0; i < read; i++)
			{
				buffer[offset + i] = (byte)~buffer[offset + i];
			}
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] data = new byte[count];
			for (int i = 0; i < count; i++)
			{
				data[i] = (byte)~buffer[offset + i];
			}
			innerStream.Write(data, 0, count);
		}

		public override void Flush()
		{
			innerStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return innerStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			innerStream.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && innerStream.CanWrite)
			{
				innerStream.Flush();
			}
			base.Dispose(disposing);
		}
	}
}
