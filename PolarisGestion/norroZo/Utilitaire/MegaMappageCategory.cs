using System;
using System.Collections.Generic;
using System.Data;
using RepGestionBase;

namespace norroZo.Utilitaire
{
	/// <summary>
	/// Une catégorie d'une table de correspondance (mega_mappage_category) : à chaque numéro interne, au plus un numéro
	/// externe (mega_mappage_item, unique par catégorie et no_interne). Un même numéro externe peut être donné à
	/// plusieurs numéros internes (valeurs des points de reprise) : Externe2Interne rend alors le plus petit.
	/// Un numéro externe vide ne désigne rien. Les lignes en quarantaine ne sont pas lues.
	/// </summary>
	public class MegaMappageCategory
	{
		public readonly MegaMappage Mappage;
		public readonly long NoCategory;
		public readonly string Nom;

		private readonly object _Verrou = new object();
		/// <summary>Numéros externes connus, par numéro interne (null : pas de numéro externe).</summary>
		private readonly Dictionary<long, string> _Externes = new Dictionary<long, string>();
		/// <summary>Mode TranslateAll, catégorie lue en entier : numéros internes par numéro externe.</summary>
		private Dictionary<string, SortedSet<long>> _Internes;

		internal MegaMappageCategory(MegaMappage mappage, long noCategory, string nom)
		{
			Mappage = mappage;
			NoCategory = noCategory;
			Nom = nom;
		}

		/// <summary>
		/// Every mode except Direct remembers the external numbers it has read in _Externes.
		/// </summary>
		private bool AvecCache
		{
			get { return Mappage.Mode != MegaMappageMode.Direct; }
		}

		/// <summary>
		/// Le numéro externe du numéro interne ; null s'il n'en a pas.
		/// </summary>
		public string Interne2Externe(ContexteMetier ctx, long interne)
		{
			lock (_Verrou)
			{
				AssureCharge(ctx);
				string externe;
				// A cached null means the number is known to have no external number, so it
				// returns without a query.
				if (AvecCache && _Externes.TryGetValue(interne, out externe))
					return externe;
				// In TranslateAll the whole category is in memory, so an internal number missing
				// from it has no external number.
				if (_Internes != null)
					return null;
				externe = (string)MegaMappage.Scalar(ctx, "SELECT no_externe FROM mega_mappage_item WHERE quarantaine = 0 AND no_mega_mappage_category = @p0 AND no_interne = @p1", NoCategory, interne);
				// Null results are cached too, so a missing mapping is queried only once.
				if (AvecCache)
					_Externes[interne] = externe;
				return externe;
			}
		}

		/// <summary>
		/// Le numéro interne qui a ce numéro externe (le plus petit s'il y en a plusieurs) ; 0 s'il n'y en a pas.
		/// </summary>
		public long Externe2Interne(ContexteMetier ctx, string externe)
		{
			// An empty external number never matches anything. Ajoute never indexes one either.
			if (string.IsNullOrEmpty(externe))
				return 0;
			lock (_Verrou)
			{
				AssureCharge(ctx);
				if (_Internes != null)
				{
					SortedSet<long> internes;
					// SortedSet.Min gives the same result as MIN() in the query, e.g. {12, 5, 40}
					// gives 5.
					return _Internes.TryGetValue(externe, out internes) && internes.Count > 0 ? internes.Min : 0;
				}
				object interne = MegaMappage.Scalar(ctx, "SELECT MIN(no_interne) FROM mega_mappage_item WHERE quarantaine = 0 AND no_mega_mappage_category = @p0 AND no_externe = @p1", NoCategory, externe);
				return interne == null ? 0 : Convert.ToInt64(interne);
			}
		}

		/// <summary>
		/// Le numéro interne a désormais ce numéro externe (celui qu'il avait est remplacé).
		/// </summary>
		public void Set(ContexteMetier ctx, long interne, string externe)
		{
			lock (_Verrou)
			{
				// The upsert also takes a quarantined row out of quarantine. Retire must run
				// before _Externes is overwritten, because it finds the old external number there.
				MegaMappage.Execute(ctx, @"INSERT INTO mega_mappage_item (no_mega_mappage_category, no_interne, no_externe) VALUES (@p0, @p1, @p2)
					ON CONFLICT (no_mega_mappage_category, no_interne) DO UPDATE SET no_externe = EXCLUDED.no_externe, quarantaine = 0", NoCategory, interne, externe);
				Retire(interne);
				if (AvecCache)
					_Externes[interne] = externe;
				if (_Internes != null)
					Ajoute(interne, externe);
			}
		}

		/// <summary>
		/// Le numéro interne n'a plus de numéro externe.
		/// </summary>
		public void Delete(ContexteMetier ctx, long interne)
		{
			Delete(ctx, interne, null, false);
		}

		/// <summary>
		/// Le numéro interne n'a plus de numéro externe ; externe, s'il est donné, seulement s'il avait celui-là.
		/// enQuarantaine : la correspondance est gardée en quarantaine (plus lue, mais visible en base) au lieu d'être
		/// supprimée.
		/// </summary>
		public void Delete(ContexteMetier ctx, long interne, string externe, bool enQuarantaine)
		{
			lock (_Verrou)
			{
				// Rows already in quarantine are excluded, so the count covers only rows actually
				// changed.
				string sql = (enQuarantaine ? "UPDATE mega_mappage_item SET quarantaine = 1 WHERE quarantaine = 0 AND " : "DELETE FROM mega_mappage_item WHERE ")
					+ "no_mega_mappage_category = @p0 AND no_interne = @p1";
				int supprimees = externe == null ? MegaMappage.Execute(ctx, sql, NoCategory, interne)
					: MegaMappage.Execute(ctx, sql + " AND no_externe = @p2", NoCategory, interne, externe);
				// Memory is updated only if a row changed. When externe does not match, nothing
				// happens. Retire runs before the null is stored, for the same reason as in Set.
				if (supprimees > 0)
				{
					Retire(interne);
					if (AvecCache)
						_Externes[interne] = null;
				}
			}
		}

		/// <summary>
		/// Oublie ce qui est gardé en mémoire : la prochaine lecture ira à la base.
		/// </summary>
		public void ResetCache()
		{
			lock (_Verrou)
			{
				_Externes.Clear();
				_Internes = null;
			}
		}

		/// <summary>
		/// Mode TranslateAll : lit la catégorie en entier si elle ne l'est pas déjà.
		/// </summary>
		private void AssureCharge(ContexteMetier ctx)
		{
			// Loads the category at most once until ResetCache. _Externes is cleared first so that
			// both dictionaries come from the same read.
			if (Mappage.Mode != MegaMappageMode.TranslateAll || _Internes != null)
				return;
			_Externes.Clear();
			_Internes = new Dictionary<string, SortedSet<long>>();
			using (IDbCommand command = MegaMappage.Commande(ctx, "SELECT no_interne, no_externe FROM mega_mappage_item WHERE quarantaine = 0 AND no_mega_mappage_category = @p0", NoCategory))
			using (IDataReader reader = command.ExecuteReader())
				while (reader.Read())
				{
					long interne = reader.GetInt64(0);
					string externe = reader.IsDBNull(1) ? null : reader.GetString(1);
					_Externes[interne] = externe;
					Ajoute(interne, externe);
				}
		}

		/// <summary>
		/// Retire le numéro interne de l'index des numéros externes (catégorie lue en entier).
		/// </summary>
		private void Retire(long interne)
		{
			string ancien;
			SortedSet<long> internes;
			// Needed only when the reverse index exists. It uses the old external number still
			// held in _Externes.
			if (_Internes != null && _Externes.TryGetValue(interne, out ancien) && ancien != null && _Internes.TryGetValue(ancien, out internes))
			{
				internes.Remove(interne);
				if (internes.Count == 0)
					_Internes.Remove(ancien);
			}
		}

		private void Ajoute(long interne, string externe)
		{
			// Empty external numbers are not indexed, so Externe2Interne cannot return them.
			if (string.IsNullOrEmpty(externe))
				return;
			SortedSet<long> internes;
			if (!_Internes.TryGetValue(externe, out internes))
				_Internes.Add(externe, internes = new SortedSet<long>());
			internes.Add(interne);
		}
	}
}
