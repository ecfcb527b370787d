namespace sydaZo.GestionCdes
{
	/// <summary>
	/// Une ligne d'un colis (si_colisdet) : le détail de commande expédié et la quantité livrée dans le colis.
	/// </summary>
	public class DetailColis
	{
		/// <summary>Le détail de la commande du colis (si_detcdecli) ; null s'il n'est plus dans la commande.</summary>
		public readonly DetailLigneCommandeClient DetailCdeClient;
		/// <summary>
		/// The quantity of this detail shipped in this colis, read from si_colisdet.qte_liv.
		/// </summary>
		public readonly decimal QteLiv;

		internal DetailColis(DetailLigneCommandeClient detailCdeClient, decimal qteLiv)
		{
			DetailCdeClient = detailCdeClient;
			QteLiv = qteLiv;
		}
	}
}
