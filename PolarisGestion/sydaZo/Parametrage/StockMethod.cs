namespace sydaZo.Parametrage
{
	/// <summary>
	/// Magasins dont le stock est proposé par un site (si_site.stock_method).
	/// </summary>
	public enum StockMethod
	{
		/// <summary>
		/// These numbers are stored in si_site.stock_method, so renumbering would change the
		/// meaning of saved sites.
		/// </summary>
		All = 0,
		DoNotHandle = 1,
		OnlyInternetMag = 2,
		OnlyNotPublished = 3,
		OnlyPublished = 4
	}
}
