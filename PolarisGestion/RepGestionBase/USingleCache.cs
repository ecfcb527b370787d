/*
 * Keeps one value per key, which the loader function computes on the first Fetch and later Fetches
 * reuse. TableChanged empties the whole cache only when the table is one of those given to the
 * constructor, so the next Fetch reloads.
 */
using System;
using System.Collections.Generic;

namespace RepGestionBase
{
	/// <summary>
	/// Cache clé → objet, chargé à la demande et vidé quand une des tables dont il dépend change.
	/// </summary>
	public class USingleCache<TKey, TValue>
	{
		public readonly string Name;
		private readonly Func<ContexteMetier, TKey, TValue> _Chargement;
		private readonly HashSet<string> _Tables;
		private readonly Dictionary<TKey, TValue> _Valeurs = new Dictionary<TKey, TValue>();

		public USingleCache(string name, Func<ContexteMetier, TKey, TValue> chargement, string[] tables)
		{
			Name = name;
			_Chargement = chargement;
			_Tables = new HashSet<string>(tables);
		}

		public TValue Fetch(ContexteMetier ctx, TKey key)
		{
			lock (_Valeurs)
			{
				TValue valeur;
				if (!_Valeurs.TryGetValue(key, out valeur))
				{
					// The loader runs inside the lock, so other Fetches wait for it.
					valeur = _Chargement(ctx, key);
					_Valeurs.Add(key, valeur);
				}
				return valeur;
			}
		}

		public void TableChanged(string table)
		{
			if (_Tables.Contains(table))
				lock (_Valeurs)
					_Valeurs.Clear();
		}
	}
}
