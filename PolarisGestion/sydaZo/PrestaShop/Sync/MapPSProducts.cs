using System.Collections.Generic;

namespace sydaZo.PrestaShop.Sync
{
	/// <summary>
	/// Correspondances article Polaris / produit PrestaShop d'un lot, par numéro d'article, dans l'ordre d'ajout.
	/// Les recherches par déclinaison et la liste des produits sont tenues en cache : InvalideCache après avoir
	/// changé les ids des éléments.
	/// </summary>
	public class MapPSProducts
	{
		/// <summary>
		/// _Items and _Ordre hold the same elements and must always change together; the caches are
		/// rebuilt from _Ordre.
		/// </summary>
		private readonly Dictionary<long, MapPSProductItem> _Items = new Dictionary<long, MapPSProductItem>();
		private readonly List<MapPSProductItem> _Ordre = new List<MapPSProductItem>();
		private Dictionary<string, MapPSProductItem> _ParDeclinaison;
		private List<string> _Produits;

		public int Count
		{
			get { return _Items.Count; }
		}

		/// <summary>Les éléments, dans l'ordre d'ajout.</summary>
		public IEnumerable<MapPSProductItem> Values
		{
			get { return _Ordre; }
		}

		public MapPSProductItem this[long noArticle]
		{
			get { return _Items[noArticle]; }
		}

		public bool ContainsKey(long noArticle)
		{
			return _Items.ContainsKey(noArticle);
		}

		/// <summary>
		/// Ajoute l'élément sous ce numéro d'article (qui ne doit pas y être déjà).
		/// </summary>
		public void Add(long noArticle, MapPSProductItem item)
		{
			// Dictionary.Add throws on a duplicate number before _Ordre is touched, so the two
			// collections stay in step.
			_Items.Add(noArticle, item);
			_Ordre.Add(item);
			InvalideCache();
		}

		/// <summary>
		/// Ajoute l'élément sous son numéro d'article.
		/// </summary>
		public void Add(MapPSProductItem item)
		{
			Add(item.P_NoArticle, item);
		}

		/// <summary>
		/// Oublie les recherches faites sur les ids PrestaShop des éléments.
		/// </summary>
		public void InvalideCache()
		{
			_ParDeclinaison = null;
			_Produits = null;
		}

		/// <summary>
		/// Retire les articles déjà traités (ceux de l'ensemble).
		/// </summary>
		public void Delete(HashSet<long> dejaTraites)
		{
			if (dejaTraites == null || dejaTraites.Count == 0)
				return;
			// Removing from _Ordre first, then from _Items, gives the same result; both must be
			// done before the caches are cleared.
			_Ordre.RemoveAll(item => dejaTraites.Contains(item.P_NoArticle));
			// The keys are copied because removing from a Dictionary while enumerating it throws.
			foreach (long noArticle in new List<long>(_Items.Keys))
				if (dejaTraites.Contains(noArticle))
					_Items.Remove(noArticle);
			InvalideCache();
		}

		/// <summary>
		/// Retire les articles sans produit PrestaShop, et note tous les articles du lot (trouvés ou non) dans
		/// l'ensemble des articles traités.
		/// </summary>
		public void DeleteAllNotFound(HashSet<long> traites)
		{
			// Every article of the batch goes into traites, found or not, before the unfound ones
			// are removed.
			foreach (long noArticle in _Items.Keys)
				traites.Add(noArticle);
			_Ordre.RemoveAll(item => item.PS_ProductID == null || item.PS_ProductID == "");
			// Copied for the same reason as in Delete: _Items cannot be changed while it is
			// enumerated.
			foreach (KeyValuePair<long, MapPSProductItem> paire in new List<KeyValuePair<long, MapPSProductItem>>(_Items))
				if (paire.Value.PS_ProductID == null || paire.Value.PS_ProductID == "")
					_Items.Remove(paire.Key);
			InvalideCache();
		}

		/// <summary>
		/// L'élément de cette déclinaison PrestaShop ; null s'il n'y en a pas.
		/// </summary>
		public MapPSProductItem GetByCombinationID(string combinationId)
		{
			// Built lazily from the ids as they are now; it goes stale if ids change without
			// InvalideCache.
			if (_ParDeclinaison == null)
			{
				_ParDeclinaison = new Dictionary<string, MapPSProductItem>();
				// When two elements share a combination, the first in insertion order is kept.
				foreach (MapPSProductItem item in _Ordre)
					if (item.PS_CombinationID != null && item.PS_CombinationID != "" && !_ParDeclinaison.ContainsKey(item.PS_CombinationID))
						_ParDeclinaison.Add(item.PS_CombinationID, item);
			}
			MapPSProductItem trouve;
			if (combinationId != null && _ParDeclinaison.TryGetValue(combinationId, out trouve))
				return trouve;
			return null;
		}

		/// <summary>
		/// Les produits PrestaShop des éléments, chacun une fois.
		/// </summary>
		public IEnumerable<string> GetPSProductsIDList()
		{
			if (_Produits == null)
			{
				_Produits = new List<string>();
				HashSet<string> vus = new HashSet<string>();
				foreach (MapPSProductItem item in _Ordre)
					if (item.PS_ProductID != null && item.PS_ProductID != "" && vus.Add(item.PS_ProductID))
						_Produits.Add(item.PS_ProductID);
			}
			// The cached list itself is returned; callers must not change it.
			return _Produits;
		}
	}
}
