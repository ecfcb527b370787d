using System;
using System.Collections.Generic;
using System.Globalization;
using ralrifen_GestionStock.Metier.Vente;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Journée de vente d'une caisse d'un magasin (entvte) : les ventes (MetierDebit) de ce jour y sont rattachées. Elle
	/// lit avec elle son magasin : nom, pays, monnaie.
	/// </summary>
	public class MetierJourneeVente : MetierObjetSynchro
	{
		private TClassTable _EntVte;
		/// <summary>Le moment des ventes créées dans la journée (CreateDebit).</summary>
		private DateTime _HeureVente;
		private string _NomMagasin = "";
		private long? _NoPays;
		private long? _NoMonnaies;
		private string _SymboleMonnaie;
		/// <summary>Les ventes de la journée chargées avec elle (LoadLigVte), par numéro.</summary>
		private readonly Dictionary<long, MetierDebit> _Debits = new Dictionary<long, MetierDebit>();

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
			// One live journée per store, caisse and day. Only the day of date is compared.
			journee.Load(ctx, new ChampWhere("entvte", string.Format("quarantaine = 0 AND no_magasin = {0} AND code_caisse = {1} AND date_vte = '{2}'",
				noMagasin, codeCaisse, StringSQL.FormatSQLDate(date))));
			if (journee.IsCreation())
			{
				journee._EntVte["no_magasin"] = noMagasin;
				journee._EntVte["code_caisse"] = (int)codeCaisse;
				// date_vte keeps only the day; the time is kept in _HeureVente.
				journee._EntVte["date_vte"] = date.Date;
			}
			// For an existing journée as well, the moment given here becomes the time of its new
			// ventes.
			journee._HeureVente = date;
			journee.ChargeMagasin(ctx);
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
			// A journée read by number takes its stored day as HeureVente, so ventes it creates
			// are timed at that day.
			journee._HeureVente = journee.GetEntVteDateVte();
			journee.ChargeMagasin(ctx);
			return journee;
		}

		/// <summary>
		/// Lit le magasin de la journée : son nom, son pays (dont le format des documents est retenu par MetierFacture)
		/// et sa monnaie.
		/// </summary>
		private void ChargeMagasin(ContexteMetier ctx)
		{
			string codeIso = null;
			string province = null;
			ctx.SQLReader(@"SELECT m.nom, m.no_pays, p.codeiso, p.province, m.no_monnaies, mo.symbole
				FROM magasin AS m
				LEFT JOIN pays AS p ON (p.no_pays = m.no_pays)
				LEFT JOIN monnaies AS mo ON (mo.no_monnaies = m.no_monnaies)
				WHERE m.no_magasin = " + (NoMagasin ?? 0), r =>
			{
				// When the store row is missing, the fields keep their defaults and the name stays
				// "".
				_NomMagasin = r.DataReader.GetString(0) ?? "";
				_NoPays = r.DataReader.IsDBNull(1) ? (long?)null : r.DataReader.GetInt64(1);
				codeIso = r.DataReader.GetString(2);
				province = r.DataReader.GetString(3);
				_NoMonnaies = r.DataReader.IsDBNull(4) ? (long?)null : r.DataReader.GetInt64(4);
				_SymboleMonnaie = r.DataReader.GetString(5);
			});
			// The country is kept only when the store has one.
			if (_NoPays != null)
				MetierFacture.RetientPays(_NoPays.Value, codeIso, province);
		}

		/// <summary>
		/// La journée de la vente de ce numéro, la vente chargée avec elle (LoadDebit la rend) ; avecDetails : avec ses
		/// lignes vendues, avecReglements : avec ses règlements.
		/// </summary>
		public static MetierJourneeVente LoadLigVte(ContexteMetier ctx, long noLigVte, bool avecDetails, bool avecReglements)
		{
			MetierDebit debit = MetierDebit.LoadLigVte(ctx, noLigVte, avecDetails, avecReglements);
			MetierJourneeVente journee = debit.MetierJourneeVente;
			if (journee == null)
				throw new LException("La vente {0} n'a pas de journée de vente", noLigVte);
			// Cached so LoadDebit returns this same object, with lines and règlements only as
			// loaded here.
			journee._Debits[noLigVte] = debit;
			return journee;
		}

		/// <summary>
		/// La vente de ce numéro : celle chargée avec la journée (LoadLigVte), sinon lue dans la base avec ses lignes
		/// et ses règlements.
		/// </summary>
		public MetierDebit LoadDebit(ContexteMetier ctx, long noLigVte)
		{
			MetierDebit debit;
			if (_Debits.TryGetValue(noLigVte, out debit))
				return debit;
			// A vente read here is not cached, so each call reads it again.
			return MetierDebit.LoadLigVte(ctx, noLigVte, true, true);
		}

		/// <summary>
		/// Compte une ouverture du tiroir-caisse (NF525) : une ligne ouverture_tiroir à l'heure actuelle, avec le magasin
		/// et le profil du contexte.
		/// </summary>
		public static void CptOpenTiroir(ContexteMetier ctx)
		{
			TClassTable ouverture = NouvelleLigne(null, "ouverture_tiroir");
			// This is the clock of the machine running the code.
			ouverture["date_ouverture"] = DateTime.Now;
			long no;
			// A number that does not parse leaves the column empty.
			if (long.TryParse(ctx.UserParams.No_Magasin, out no))
				ouverture["no_magasin"] = no;
			if (long.TryParse(ctx.NoProfil, out no))
				ouverture["no_profil"] = no;
			// Saved at once, with no transaction.
			ouverture.Sauvegarde(ctx.SqlConnection, null);
			ctx.CacheStore.TableChanged("ouverture_tiroir");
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

		/// <summary>Le nom du magasin de la journée ; "" s'il n'en a pas.</summary>
		public string GetNomMagasin()
		{
			return _NomMagasin;
		}

		/// <summary>Le pays du magasin de la journée (magasin.no_pays) ; null s'il n'en a pas.</summary>
		public long? GetPaysMagasin()
		{
			return _NoPays;
		}

		/// <summary>
		/// Le format des nombres et des montants dans la monnaie noMonnaies, null pour celle du magasin : celui de la
		/// culture du traitement, avec le symbole de la monnaie du magasin. Seule la monnaie du magasin est connue.
		/// </summary>
		public NumberFormatInfo GetNumberFormatInfo(long? noMonnaies)
		{
			// Both null and the store's own currency are accepted; any other currency throws.
			if (noMonnaies != null && noMonnaies != _NoMonnaies)
				throw new LException("La monnaie {0} n'est pas celle du magasin {1}", noMonnaies.Value, _NomMagasin);
			// Cloned so that changing the symbol does not alter the culture's shared format.
			NumberFormatInfo format = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			if (!string.IsNullOrEmpty(_SymboleMonnaie))
				format.CurrencySymbol = _SymboleMonnaie;
			return format;
		}

		/// <summary>
		/// Nouvelle vente de la journée (enregistrée par sa Sauvegarde), faite par le vendeur ; modeEcole : vente de
		/// formation. La journée est d'abord enregistrée si elle ne l'est pas encore.
		/// </summary>
		public MetierDebit CreateDebit(ContexteMetier ctx, long noVendeur, bool modeEcole)
		{
			// The journée is saved first so the vente can link to its no_entvte.
			if (IsCreation())
				Sauvegarde(ctx, true);
			return new MetierDebit(this, noVendeur, modeEcole);
		}
	}
}
