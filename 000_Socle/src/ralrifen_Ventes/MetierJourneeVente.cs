using System;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Journée de vente d'une caisse d'un magasin (entvte) : les ventes (MetierDebit) de ce jour y sont rattachées.
	/// </summary>
	public class MetierJourneeVente : MetierObjetSynchro
	{
		private TClassTable _EntVte;
		/// <summary>Le moment des ventes créées dans la journée (CreateDebit).</summary>
		private DateTime _HeureVente;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_EntVte = NouvelleLigne(Parent, "entvte");
			return new TClassTable[] { _EntVte };
		}

		/// <summary>
		/// La journée de vente du jour de date pour la caisse du magasin, à créer si elle n'existe pas encore (elle l'est
		/// alors par Sauvegarde) ; les ventes créées dans la journée sont faites à date (jour et heure).
		/// </summary>
		public static MetierJourneeVente AutoCreateVente(ContexteMetier ctx, DateTime date, long noMagasin, short codeCaisse)
		{
			MetierJourneeVente journee = new MetierJourneeVente();
			journee.Load(ctx, new ChampWhere("entvte", string.Format("quarantaine = 0 AND no_magasin = {0} AND code_caisse = {1} AND date_vte = '{2}'",
				noMagasin, codeCaisse, StringSQL.FormatSQLDate(date))));
			if (journee.IsCreation())
			{
				journee._EntVte["no_magasin"] = noMagasin;
				journee._EntVte["code_caisse"] = (int)codeCaisse;
				journee._EntVte["date_vte"] = date.Date;
			}
			journee._HeureVente = date;
			return journee;
		}

		/// <summary>
		/// La journée de ce numéro ; null si elle n'existe pas.
		/// </summary>
		internal static MetierJourneeVente Charge(ContexteMetier ctx, long noEntVte)
		{
			MetierJourneeVente journee = new MetierJourneeVente();
			journee.Load(ctx, new ChampWhere("entvte", "no_entvte = " + noEntVte));
			if (journee.IsCreation())
				return null;
			journee._HeureVente = journee.GetEntVteDateVte();
			return journee;
		}

		/// <summary>Le numéro de la journée ; null tant qu'elle n'est pas enregistrée.</summary>
		internal long? NoEntVte
		{
			get { return Numero(_EntVte, "no_entvte"); }
		}

		internal long? NoMagasin
		{
			get { return Numero(_EntVte, "no_magasin"); }
		}

		internal DateTime HeureVente
		{
			get { return _HeureVente; }
		}

		public DateTime GetEntVteDateVte()
		{
			return Convert.ToDateTime(_EntVte["date_vte"]);
		}

		/// <summary>
		/// Nouvelle vente de la journée (enregistrée par sa Sauvegarde), faite par le vendeur ; modeEcole : vente de
		/// formation. La journée est d'abord enregistrée si elle ne l'est pas encore.
		/// </summary>
		public MetierDebit CreateDebit(ContexteMetier ctx, long noVendeur, bool modeEcole)
		{
			if (IsCreation())
				Sauvegarde(ctx, true);
			return new MetierDebit(this, noVendeur, modeEcole);
		}
	}
}
