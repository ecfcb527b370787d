using System.IO;
using System.Threading;

namespace TemplateObjet
{
	/// <summary>
	/// Suivi d'un traitement long : son annulation, que le traitement vérifie à chaque étape.
	/// </summary>
	public class ProgressTraitment
	{
		/// <summary>
		/// Never reset, so once Cancel is called every later CancelCheck throws.
		/// </summary>
		private readonly ManualResetEvent _Annule = new ManualResetEvent(false);
		private readonly CancellationTokenSource _AnnuleTaches = new CancellationTokenSource();

		public void Cancel()
		{
			_Annule.Set();
			_AnnuleTaches.Cancel();
		}

		/// <summary>
		/// Jeton d'annulation des tâches (appels HTTP) faites pour le traitement : annulé avec le traitement.
		/// </summary>
		public CancellationToken CreateCancelToken()
		{
			// Every call returns the same token, cancelled together with _Annule.
			return _AnnuleTaches.Token;
		}

		/// <summary>
		/// Lève CancelException si le traitement a été annulé.
		/// </summary>
		public void CancelCheck()
		{
			// WaitOne(0) only tests the state and never blocks.
			if (_Annule.WaitOne(0))
				throw new CancelException();
		}

		/// <summary>
		/// Attend, l'annulation interrompant l'attente.
		/// </summary>
		public void CancelableSleep(int millisecondes)
		{
			// Returns early when Cancel sets the event, then throws. A full wait without
			// cancellation returns normally.
			_Annule.WaitOne(millisecondes);
			CancelCheck();
		}

		public void Copy(Stream source, Stream destination)
		{
			byte[] tampon = new byte[81920];
			int lus;
			while ((lus = source.Read(tampon, 0, tampon.Length)) > 0)
			{
				// Checked after each read and before writing, so a cancelled copy never writes the
				// block it just read.
				CancelCheck();
				destination.Write(tampon, 0, lus);
			}
		}
	}
}
