using System.Collections.Generic;

namespace sydaZo.PrestaShop.Sync
{
	/// <summary>
	/// Quantités commandées sur le site et pas encore importées en vente, par produit et déclinaison PrestaShop.
	/// </summary>
	public class PrestaShopReservedStock
	{
		private readonly Dictionary<string, int> _Quantites = new Dictionary<string, int>();

		/// <summary>
		/// La clé d'un produit et de sa déclinaison ; sans déclinaison (null, vide ou 0) : celle du produit seul.
		/// </summary>
		private static string Cle(string productId, string combinationId)
		{
			// null, "" and "0" share one key, so product 12 without a combination is always
			// "12/0"; with combination 34 it is "12/34".
			if (combinationId == null || combinationId == "" || combinationId == "0")
				combinationId = "0";
			// A null product gives "/0…", a key of its own.
			return (productId ?? "") + "/" + combinationId;
		}

		/// <summary>
		/// Ajoute une quantité commandée au produit (et à sa déclinaison).
		/// </summary>
		public void Add(string productId, string combinationId, int qty)
		{
			string cle = Cle(productId, combinationId);
			int quantite;
			_Quantites.TryGetValue(cle, out quantite);
			// A negative qty lowers the total; nothing keeps it from going below 0.
			_Quantites[cle] = quantite + qty;
		}

		/// <summary>
		/// La quantité réservée du produit (et de sa déclinaison) ; 0 si rien n'est réservé.
		/// </summary>
		public int GetReservedStocksFor(string productId, string combinationId)
		{
			int quantite;
			_Quantites.TryGetValue(Cle(productId, combinationId), out quantite);
			return quantite;
		}
	}
}
