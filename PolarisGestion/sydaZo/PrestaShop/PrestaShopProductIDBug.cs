using TemplateObjet;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Déclinaison PrestaShop rendue sans son produit (id_product à 0) : l'enregistrer la détacherait.
	/// </summary>
	public class PrestaShopProductIDBug : LException
	{
		/// <summary>
		/// Thrown by _SyncStocksV5 before the combination is stored; it ends the current SyncStocks
		/// call.
		/// </summary>
		public PrestaShopProductIDBug(string combinationId)
			: base("La déclinaison PrestaShop #{0} est rendue sans produit (id_product = 0) : elle n'est pas mise à jour, vérifiez-la dans PrestaShop", combinationId)
		{
		}
	}
}
