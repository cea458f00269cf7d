using System.IO;

namespace LogicNP.CryptoLicensing.Generator.NetCore
{
	/// <summary>
	/// The encrypted project format over a stream: every byte read or written is inverted,
	/// as PartitionService does for a project file. Closing it flushes, and leaves the stream open.
	/// </summary>
	internal sealed class BookmarkDictionary : Stream
	{
		private Stream namesSet;

		internal BookmarkDictionary(Stream stream)
		{
			namesSet = stream;
		}

		public override bool CanRead
		{
			get { return namesSet.CanRead; }
		}

		public override bool CanSeek
		{
			get { return namesSet.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return namesSet.CanWrite; }
		}

		public override long Length
		{
			get { return namesSet.Length; }
		}

		public override long Position
		{
			get { return namesSet.Position; }
			set { namesSet.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = namesSet.Read(buffer, offset, count);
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
			namesSet.Write(data, 0, count);
		}

		public override void Flush()
		{
			namesSet.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return namesSet.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			namesSet.SetLength(value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && namesSet.CanWrite)
			{
				namesSet.Flush();
			}
			base.Dispose(disposing);
		}
	}
}
