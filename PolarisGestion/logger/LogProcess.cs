using System;
using System.Diagnostics;

namespace logger
{
	/// <summary>
	/// Étape d'un journal, ouverte par ULog.Do ou DoAndLog et close par Dispose ;
	/// celle de DoAndLog écrit sa fin et sa durée.
	/// </summary>
	public class LogProcess : IDisposable
	{
		private readonly Action<string> _Fin;
		private readonly Stopwatch _Duree = Stopwatch.StartNew();

		internal LogProcess(Action<string> fin)
		{
			_Fin = fin;
		}

		/// <summary>
		/// Only a step from DoAndLog has a callback, so disposing a step from Do writes nothing.
		/// </summary>
		public void Dispose()
		{
			if (_Fin != null)
				_Fin(string.Format("{0} ms", _Duree.ElapsedMilliseconds));
		}
	}
}
