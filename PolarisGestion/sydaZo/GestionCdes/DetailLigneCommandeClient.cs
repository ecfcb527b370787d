using System;
using ralrifen_Ventes;
using RepMetier;

namespace sydaZo.GestionCdes
{
	/// <summary>
	/// Le détail d'une ligne de commande client (si_detcdecli) : un article (une taille du produit de la ligne), ses
	/// quantités commandée, expédiée et annulée, et ses prix.
	/// </summary>
	public class DetailLigneCommandeClient
	{
		/// <summary>
		/// Prix et conditions d'un détail : prix unitaire TTC vendu et normal, facteurs des taxes incluses (taxe1,
		/// ex. 1.2 pour 20 %) et exclues (taxe2), date de disponibilité de l'article (DateTime.MinValue : aucune),
		/// statut de la vente.
		/// </summary>
		public class DetailCommandeClientArgs
		{
			public readonly decimal PVUTTC;
			public readonly decimal PVUTTCNormal;
			public readonly decimal Taxe1;
			public readonly decimal Taxe2;
			public readonly DateTime DateDispo;
			public readonly StatutVte Statut;

			public DetailCommandeClientArgs(decimal pvuttc, decimal pvuttcNormal, decimal taxe1, decimal taxe2, DateTime dateDispo, StatutVte statut)
			{
				PVUTTC = pvuttc;
				PVUTTCNormal = pvuttcNormal;
				Taxe1 = taxe1;
				Taxe2 = taxe2;
				DateDispo = dateDispo;
				Statut = statut;
			}
		}

		internal readonly TClassTable Table;

		internal DetailLigneCommandeClient(string noArticle)
		{
			Table = new TClassTable(null, new TRefTable("si_detcdecli"), null);
			// Quantities start at 0 rather than null, and quarantaine at 0 so later loads find the
			// row.
			Table["quarantaine"] = 0;
			Table["no_article"] = Convert.ToInt64(noArticle);
			Table["qte_cde"] = 0m;
			Table["qte_exp"] = 0m;
			Table["qte_annul"] = 0m;
		}

		internal DetailLigneCommandeClient(TClassTable table)
		{
			Table = table;
		}

		internal string NoArticle
		{
			get { return Convert.ToString(Table["no_article"]); }
		}

		internal decimal QteCde
		{
			get { return Nombre("qte_cde"); }
		}

		internal decimal QteExp
		{
			get { return Nombre("qte_exp"); }
		}

		internal decimal QteAnnul
		{
			get { return Nombre("qte_annul"); }
		}

		internal decimal Pvuttc
		{
			get { return Nombre("pvuttc"); }
		}

		/// <summary>
		/// Fixe la quantité commandée et les prix du détail.
		/// </summary>
		internal void FixeQte(int qte, DetailCommandeClientArgs args)
		{
			// The prices are overwritten on every call, including when qte is 0.
			Table["qte_cde"] = (decimal)qte;
			Table["pvuttc"] = args.PVUTTC;
			Table["pvuttc_normal"] = args.PVUTTCNormal;
			Table["taxe1"] = args.Taxe1;
			Table["taxe2"] = args.Taxe2;
			// DateTime.MinValue means no date and stores null. Otherwise only the date part is
			// kept.
			Table["date_dispo"] = args.DateDispo == DateTime.MinValue ? (object)null : args.DateDispo.Date;
			Table["statut_vte"] = args.Statut;
		}

		/// <summary>
		/// Annule ce qui n'a pas été expédié.
		/// </summary>
		internal void Annule()
		{
			// Example: 5 ordered and 2 shipped give 3 cancelled. It is recomputed on each call, so
			// it follows any later qte_exp.
			Table["qte_annul"] = QteCde - QteExp;
		}

		/// <summary>
		/// Ce qui n'a pas été annulé est livré.
		/// </summary>
		internal void Vend()
		{
			// Example: 5 ordered and 3 cancelled give 2 shipped. Whichever of Annule and Vend runs
			// last, qte_exp plus qte_annul equals qte_cde.
			Table["qte_exp"] = QteCde - QteAnnul;
		}

		private decimal Nombre(string colonne)
		{
			// A null column reads as 0.
			return Table[colonne] == null ? 0 : Convert.ToDecimal(Table[colonne]);
		}
	}
}
