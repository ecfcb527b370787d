using System.IO;

namespace TemplateObjet
{
	/// <summary>
	/// Enveloppe d'un flux qui compte les octets écrits ; le flux enveloppé est fermé avec elle.
	/// </summary>
	public class StatsStream : NonClosingStream
	{
		/// <summary>Octets écrits dans le flux.</summary>
		public long Written { get; private set; }

		public StatsStream(Stream flux)
			: base(flux)
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_Flux.Write(buffer, offset, count);
			// Added only after a successful write. Reads are never counted.
			Written += count;
		}

		protected override void Dispose(bool disposing)
		{
			// The base flushes the wrapped stream first, then it is disposed.
			base.Dispose(disposing);
			if (disposing)
				_Flux.Dispose();
		}
	}
}
