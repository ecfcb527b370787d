namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Exportateur du pont PrestaShop dont on peut demander qu'il renvoie tout au prochain passage.
	/// </summary>
	public interface IPrestaShopExporter
	{
		/// <summary>
		/// Oublie le point de reprise : le prochain passage renvoie toutes les lignes.
		/// </summary>
		void MarkForResyncAll();
	}
}
