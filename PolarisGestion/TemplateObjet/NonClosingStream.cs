using System;
using System.IO;

namespace TemplateObjet
{
	/// <summary>
	/// Enveloppe d'un flux qui ne ferme pas le flux enveloppé à sa fermeture (le flux reste à son propriétaire).
	/// </summary>
	public class NonClosingStream : Stream
	{
		/// <summary>Le flux enveloppé.</summary>
		protected readonly Stream _Flux;

		public NonClosingStream(Stream flux)
		{
			// Rejected at once, because every member uses _Flux.
			if (flux == null)
				throw new ArgumentNullException("flux");
			_Flux = flux;
		}

		/// <summary>
		/// Every member forwards unchanged, so reading, writing or seeking through the wrapper
		/// moves the wrapped stream's position.
		/// </summary>
		public override bool CanRead => _Flux.CanRead;
		public override bool CanSeek => _Flux.CanSeek;
		public override bool CanWrite => _Flux.CanWrite;
		public override long Length => _Flux.Length;

		public override long Position
		{
			get { return _Flux.Position; }
			set { _Flux.Position = value; }
		}

		public override void Flush()
		{
			_Flux.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _Flux.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _Flux.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			_Flux.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_Flux.Write(buffer, offset, count);
		}

		/// <summary>
		/// Vide le flux enveloppé sans le fermer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Flushes only writable streams. The wrapped stream is never disposed here; its owner
			// closes it.
			if (disposing && _Flux.CanWrite)
				_Flux.Flush();
			base.Dispose(disposing);
		}
	}
}
