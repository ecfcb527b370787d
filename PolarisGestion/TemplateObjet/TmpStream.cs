using System;
using System.IO;

namespace TemplateObjet
{
	/// <summary>
	/// Flux temporaire : gardé en mémoire jusqu'à une taille donnée, puis recopié dans un fichier temporaire qui
	/// disparaît à la fermeture du flux.
	/// </summary>
	public class TmpStream : Stream
	{
		private readonly long _TailleMemoire;
		private Stream _Contenu;
		private bool _EnFichier;

		private TmpStream(long tailleMemoire)
		{
			// A negative size becomes 0, so the first write of at least one byte moves to a file.
			_TailleMemoire = tailleMemoire < 0 ? 0 : tailleMemoire;
			_Contenu = new MemoryStream();
		}

		/// <summary>
		/// Flux temporaire gardé en mémoire jusqu'à tailleMemoire octets.
		/// </summary>
		public static Stream CreateWith(long tailleMemoire)
		{
			return new TmpStream(tailleMemoire);
		}

		/// <summary>
		/// Flux temporaire gardé en mémoire jusqu'à mo mégaoctets.
		/// </summary>
		public static Stream CreateWithMb(int mo)
		{
			// Cast before multiplying: 4096 Mo is 4 294 967 296 bytes, which would overflow an
			// int.
			return new TmpStream((long)mo * 1024L * 1024L);
		}

		/// <summary>
		/// Passe le contenu en fichier temporaire quand l'écriture prévue dépasse la taille gardée en mémoire.
		/// </summary>
		private void AssurePlace(long tailleFinale)
		{
			// Once in a file, the content never returns to memory.
			if (_EnFichier || tailleFinale <= _TailleMemoire)
				return;
			string chemin = Path.GetTempFileName();
			// DeleteOnClose removes the temporary file when this FileStream closes, which Dispose
			// does. GetTempFileName has already created it empty.
			FileStream fichier = new FileStream(chemin, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 65536, FileOptions.DeleteOnClose);
			// The position is kept across the switch, so the caller carries on where it was.
			long position = _Contenu.Position;
			_Contenu.Position = 0;
			_Contenu.CopyTo(fichier);
			fichier.Position = position;
			_Contenu.Dispose();
			_Contenu = fichier;
			_EnFichier = true;
		}

		public override bool CanRead => _Contenu != null && _Contenu.CanRead;
		public override bool CanSeek => _Contenu != null && _Contenu.CanSeek;
		public override bool CanWrite => _Contenu != null && _Contenu.CanWrite;
		public override long Length => _Contenu.Length;

		public override long Position
		{
			get { return _Contenu.Position; }
			set { _Contenu.Position = value; }
		}

		public override void Flush()
		{
			_Contenu.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _Contenu.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return _Contenu.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			// Shrinking never moves to a file, because tailleFinale stays at or below the current
			// limit test.
			AssurePlace(value);
			_Contenu.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Final size = max(length, position + count). With a limit of 10 and length 8, a
			// 4-byte write at position 4 stays in memory (8). The same write at position 8 reaches
			// 12 and moves to a file.
			AssurePlace(Math.Max(_Contenu.Length, _Contenu.Position + count));
			_Contenu.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _Contenu != null)
			{
				_Contenu.Dispose();
				// Once null, CanRead, CanSeek and CanWrite report false.
				_Contenu = null;
			}
			base.Dispose(disposing);
		}
	}
}
