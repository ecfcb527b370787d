using System;

namespace logger
{
	/// <summary>
	/// Étape d'un journal, ouverte par ULog.Do et close par Dispose.
	/// </summary>
	public class LogProcess : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
