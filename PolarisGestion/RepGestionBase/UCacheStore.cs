using System;
using System.Collections.Generic;

namespace RepGestionBase
{
	/// <summary>
	/// Les caches d'un processus, chacun vidé quand une de ses tables change.
	/// </summary>
	public class UCacheStore
	{
		private readonly Dictionary<string, object> _Caches = new Dictionary<string, object>();
		private readonly List<Action<string>> _TableChanged = new List<Action<string>>();

		/// <summary>Une table a changé (les services qui en dépendent s'y abonnent).</summary>
		public event Action<string> Changed;

		/// <summary>
		/// Le cache du nom que donne la fabrique, créé au premier appel.
		/// </summary>
		public USingleCache<TKey, TValue> GetOrCreate<TKey, TValue>(Func<USingleCache<TKey, TValue>> fabrique)
		{
			// The factory runs on every call. When a cache of that name exists, the new one is
			// dropped and the first one is returned.
			USingleCache<TKey, TValue> nouveau = fabrique();
			lock (_Caches)
			{
				object existant;
				if (_Caches.TryGetValue(nouveau.Name, out existant))
					return (USingleCache<TKey, TValue>)existant;
				_Caches.Add(nouveau.Name, nouveau);
				_TableChanged.Add(nouveau.TableChanged);
				return nouveau;
			}
		}

		/// <summary>
		/// Vide les caches qui dépendent de la table.
		/// </summary>
		public void TableChanged(string table)
		{
			lock (_Caches)
				foreach (Action<string> tableChanged in _TableChanged)
					tableChanged(table);
			// Raised outside the lock, so subscribers such as Garvaren.Invalidate do not run while
			// _Caches is held.
			if (Changed != null)
				Changed(table);
		}
	}
}
