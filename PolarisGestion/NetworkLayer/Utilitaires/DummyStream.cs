/*
 * Counts the bytes written to it and discards them, so Length and Position both report the total
 * written. Reads, seeks and resizing throw NotSupportedException.
 */
using System;
using System.IO;

namespace NetworkLayer.Utilitaires
{
	/// <summary>
	/// Flux d'écriture qui ne garde rien (pour calculer une empreinte au fil de l'écriture).
	/// </summary>
	public class DummyStream : Stream
	{
		private long _Longueur;

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => _Longueur;

		public override long Position
		{
			get { return _Longueur; }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Only count is added and the buffer is never read, so writing 10 bytes and then 6
			// gives Length 16.
			_Longueur += count;
		}
	}
}
