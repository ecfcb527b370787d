namespace sydaZo.PrestaShop.Sync
{
	/// <summary>
	/// Un article Polaris et le produit (et la déclinaison) PrestaShop qui lui correspond ; ids à null tant qu'ils
	/// ne sont pas trouvés.
	/// </summary>
	public class MapPSProductItem
	{
		/// <summary>
		/// Key used by MapPSProducts.Add(item).
		/// </summary>
		public long P_NoArticle;
		/// <summary>
		/// Null or "" both count as not found in MapPSProducts.
		/// </summary>
		public string PS_ProductID = null;
		public string PS_CombinationID = null;

		public MapPSProductItem()
		{
		}

		public MapPSProductItem(long noArticle)
		{
			P_NoArticle = noArticle;
		}
	}
}
