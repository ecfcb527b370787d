using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InfosReaders;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using sydaZo.GestionCdes.Enums;
using TemplateObjet;

namespace sydaZo.GestionCdes
{
	/// <summary>
	/// Commande client d'un site internet : entête (si_entcdecli), adresse de livraison (si_entcde_adr_liv), une ligne
	/// par produit (si_ligcdecli) et un détail par article de la ligne (si_detcdecli), règlements (si_modreg).
	/// Les modifications sont gardées jusqu'à Sauvegarde, qui les enregistre ensemble.
	/// </summary>
	public class CommandeClient
	{
		/// <summary>Le numéro de la commande (code_ent) : séquence de l'année << 14 | magasin.</summary>
		private const int BitsMagasin = 14;

		private readonly ConfigSiteInternet _Site;
		private readonly TClassTable _Entete;
		private TClassTable _AdresseLivraison;
		private readonly List<Ligne> _Lignes = new List<Ligne>();
		private readonly List<TClassTable> _Reglements = new List<TClassTable>();
		/// <summary>
		/// Bons first used since the last Sauvegarde. Each one gets bon.n_retour raised once at the
		/// next Sauvegarde, and then the list is cleared.
		/// </summary>
		private readonly List<long> _BonsAUtiliser = new List<long>();
		/// <summary>
		/// Set by UtiliseReservation when the reservation changes. Sauvegarde marks that commande
		/// Soldee and then clears this field.
		/// </summary>
		private long? _ReservationASolder;
		private InfosTransporteur _Transporteur;

		/// <summary>
		/// Une ligne de la commande : un produit (no_critmod) et ses détails.
		/// </summary>
		private class Ligne
		{
			public readonly TClassTable Table;
			public readonly List<DetailLigneCommandeClient> Details = new List<DetailLigneCommandeClient>();

			public Ligne(TClassTable table)
			{
				Table = table;
			}

			public string NoCritmod
			{
				get { return Convert.ToString(Table["no_critmod"]); }
			}
		}

		/// <summary>
		/// Nouvelle commande internet du site, dans son magasin, confiée au profil noProfil.
		/// </summary>
		public CommandeClient(ConfigSiteInternet site, string noProfil, ParamsUtilisateur userParams)
		{
			// Checked before anything is set, because no_magasin here and the article lookup in
			// FixeQte both need the site's magasin.
			if (site.Magasin == null)
				throw new LException("Le site {0} n'a pas de magasin : il ne peut pas recevoir de commande !", site.NoSite);
			_Site = site;
			_Entete = NouvelleLigne("si_entcdecli");
			_Entete["no_si_site"] = Convert.ToInt64(site.NoSite);
			_Entete["no_magasin"] = Convert.ToInt64(site.Magasin.NoMagasin);
			_Entete["typecommande"] = TypeCdeClient.Internet;
			_Entete["etat"] = EtatCdeClient.EnCours;
			_Entete["remise_client"] = 0m;
			_Entete["frais_de_port"] = 0m;
			// A null or empty profile leaves no_profil unset. Any other text must be numeric, or
			// Convert.ToInt64 throws.
			if (noProfil != null && noProfil != "")
				_Entete["no_profil"] = Convert.ToInt64(noProfil);
		}

		private CommandeClient(ConfigSiteInternet site, TClassTable entete)
		{
			_Site = site;
			_Entete = entete;
		}

		/// <summary>
		/// La commande de ce numéro ; null si elle n'existe pas ou a été supprimée.
		/// </summary>
		public static CommandeClient CreateFromNoCdeClient(ProgressTraitment traitment, Pool pool, ParamsUtilisateur userParams, string noCde)
		{
			long no;
			// A non-numeric number gives null, as a missing commande does.
			if (!long.TryParse(noCde, out no))
				return null;
			return Charge(traitment, pool, "quarantaine = 0 AND no_si_entcdecli = " + no);
		}

		/// <summary>
		/// La commande qui porte ce numéro externe (donné par le site, SetExternalNo) ; null s'il n'y en a pas.
		/// </summary>
		public static CommandeClient CreateFromExternalNoCdeClient(ProgressTraitment traitment, Pool pool, ParamsUtilisateur userParams, string noExterne)
		{
			long no;
			if (!long.TryParse(noExterne, out no))
				return null;
			return Charge(traitment, pool, "quarantaine = 0 AND no_externe = " + no);
		}

		private static CommandeClient Charge(ProgressTraitment traitment, Pool pool, string condition)
		{
			// One connection serves the whole load. It is released in finally, even when nothing
			// is found or a read throws.
			IDbConnection connection = pool.GetConnection(traitment);
			try
			{
				TClassTable entete = LigneExistante(connection, "si_entcdecli", condition);
				if (entete == null)
					return null;
				// The site is null when si_site has no row for no_si_site.
				CommandeClient cde = new CommandeClient(ConfigSiteInternet.CreateFromNo(traitment, pool, Convert.ToString(entete["no_si_site"])), entete);
				// Without no_si_entcde_adr_liv, _AdresseLivraison stays null until
				// SetAdresseLivraison is called.
				if (entete["no_si_entcde_adr_liv"] != null)
					cde._AdresseLivraison = LigneExistante(connection, "si_entcde_adr_liv", "no_si_entcde_adr_liv = " + entete["no_si_entcde_adr_liv"]);
				// Lines, details and payments are read in key order, skipping quarantined rows.
				// Sauvegarde writes them back in that same order.
				foreach (string noLigne in Numeros(traitment, connection, "SELECT no_si_ligcdecli FROM si_ligcdecli WHERE quarantaine = 0 AND no_si_entcdecli = " + cde.NoCde + " ORDER BY no_si_ligcdecli"))
				{
					Ligne ligne = new Ligne(LigneExistante(connection, "si_ligcdecli", "no_si_ligcdecli = " + noLigne));
					foreach (string noDetail in Numeros(traitment, connection, "SELECT no_si_detcdecli FROM si_detcdecli WHERE quarantaine = 0 AND no_si_ligcdecli = " + noLigne + " ORDER BY no_si_detcdecli"))
						ligne.Details.Add(new DetailLigneCommandeClient(LigneExistante(connection, "si_detcdecli", "no_si_detcdecli = " + noDetail)));
					cde._Lignes.Add(ligne);
				}
				foreach (string noReglement in Numeros(traitment, connection, "SELECT no_si_modreg FROM si_modreg WHERE quarantaine = 0 AND no_si_entcdecli = " + cde.NoCde + " ORDER BY no_si_modreg"))
					cde._Reglements.Add(LigneExistante(connection, "si_modreg", "no_si_modreg = " + noReglement));
				if (entete["no_si_transporteur"] != null)
					cde._Transporteur = InfosTransporteur.CreateFromNo(traitment, pool, Convert.ToString(entete["no_si_transporteur"]));
				return cde;
			}
			finally
			{
				pool.Delock(connection);
			}
		}

		/// <summary>Le numéro de la commande (no_si_entcdecli) ; null tant qu'elle n'est pas enregistrée.</summary>
		public string NoCde
		{
			get { return Convert.ToString(_Entete["no_si_entcdecli"]); }
		}

		/// <summary>Le client de la commande (no_membre) ; null s'il n'est pas encore donné.</summary>
		public string NoMembre
		{
			get { return _Entete["no_membre"] == null ? null : Convert.ToString(_Entete["no_membre"]); }
		}

		public ConfigSiteInternet SiteInternet
		{
			get { return _Site; }
		}

		/// <summary>
		/// Le numéro de la commande tel que le site le montre : type de commande, année sur 2 chiffres, magasin sur 4 et
		/// séquence de l'année sur 6 (code_ent).
		/// </summary>
		public string CodeCdeFormated
		{
			get
			{
				long code = Convert.ToInt64(_Entete["code_ent"]);
				// The magasin is the low 14 bits of code_ent and the sequence is the rest.
				// Example: code_ent 688135 = 42 << 14 | 7, typecommande 1 and year % 100 = 24 give
				// "1240007000042".
				return string.Format("{0}{1:00}{2:0000}{3:000000}", Convert.ToInt32(_Entete["typecommande"]), DateCde.Year % 100,
					code & ((1L << BitsMagasin) - 1), code >> BitsMagasin);
			}
		}

		/// <summary>Quantité commandée : somme des quantités commandées des détails.</summary>
		public decimal QteCde
		{
			get { return Details.Sum(d => d.QteCde); }
		}

		/// <summary>
		/// Le site peut encore la changer : elle n'est ni annulée ni soldée, et rien n'en a été expédié.
		/// </summary>
		public bool IsModifiable
		{
			// A single detail with qte_exp other than 0 freezes the whole commande. An empty
			// commande stays modifiable unless it is cancelled or soldée.
			get { return _Entete["date_annulation"] == null && Etat != EtatCdeClient.Soldee && Details.All(d => d.QteExp == 0); }
		}

		public DateTime DateCde
		{
			// An unset date reads as DateTime.MinValue.
			get { return _Entete["date_cde"] == null ? DateTime.MinValue : Convert.ToDateTime(_Entete["date_cde"]); }
			set
			{
				_Entete["date_cde"] = value;
				// date_cde_year is kept in step with date_cde. Sauvegarde numbers code_ent per
				// year from it, so set the date only through this setter.
				_Entete["date_cde_year"] = value.Year;
			}
		}

		/// <summary>Adresse IP de l'internaute qui a passé la commande.</summary>
		public string InternauteIP
		{
			get { return (string)_Entete["internaute_ip"]; }
			set { _Entete["internaute_ip"] = value; }
		}

		/// <summary>Texte du bon de livraison.</summary>
		public string Texte
		{
			get { return (string)_Entete["texte"]; }
			set { _Entete["texte"] = value; }
		}

		public decimal TotalFraisDePortTTC
		{
			get { return Nombre(_Entete, "frais_de_port"); }
			set { _Entete["frais_de_port"] = value; }
		}

		/// <summary>Remise TTC accordée au client sur la commande.</summary>
		public decimal TotalRemise
		{
			get { return Nombre(_Entete, "remise_client"); }
			set { _Entete["remise_client"] = value; }
		}

		public InfosTransporteur Transporteur
		{
			get { return _Transporteur; }
			set
			{
				_Transporteur = value;
				// The column follows the object. Null clears it.
				_Entete["no_si_transporteur"] = value == null ? (object)null : Convert.ToInt64(value.NoTransporteur);
			}
		}

		/// <summary>
		/// Ce que le client doit encore : le total TTC (articles non annulés, plus frais de port, moins remise, quand il
		/// reste un article) moins les règlements.
		/// </summary>
		public decimal ResteAPayer
		{
			get
			{
				// Port and remise count only while at least one non-cancelled unit remains. When
				// everything is cancelled, the total is 0 and the payments show as a negative
				// amount. Example: 2 units at 10, port 5, remise 3 gives 22. After paying 20, 2 is
				// left.
				decimal quantite = Details.Sum(d => d.QteCde - d.QteAnnul);
				decimal total = quantite > 0 ? Details.Sum(d => (d.QteCde - d.QteAnnul) * d.Pvuttc) + TotalFraisDePortTTC - TotalRemise : 0;
				return total - _Reglements.Sum(r => Nombre(r, "rg"));
			}
		}

		private EtatCdeClient Etat
		{
			// An unset etat reads as EnCours.
			get { return _Entete["etat"] == null ? EtatCdeClient.EnCours : (EtatCdeClient)Convert.ToInt32(_Entete["etat"]); }
			set { _Entete["etat"] = value; }
		}

		private IEnumerable<DetailLigneCommandeClient> Details
		{
			get { return _Lignes.SelectMany(l => l.Details); }
		}

		/// <summary>
		/// Le détail de ce numéro (no_si_detcdecli) ; null s'il n'est pas dans la commande.
		/// </summary>
		internal DetailLigneCommandeClient GetDetail(string noDetail)
		{
			// Unsaved details have no number yet, so they match no numeric noDetail.
			return Details.FirstOrDefault(d => Convert.ToString(d.Table["no_si_detcdecli"]) == noDetail);
		}

		/// <summary>
		/// La nouvelle commande sera enregistrée sous ce numéro (celui que le site lui connaît).
		/// </summary>
		public void ForceNoCdeCli(string noCde)
		{
			// Allowed only before the first Sauvegarde, because this number is the row's key.
			if (!_Entete.Creation)
				throw new LException("La commande {0} existe déjà : son numéro ne peut plus changer !", NoCde);
			_Entete["no_si_entcdecli"] = Convert.ToInt64(noCde);
		}

		/// <summary>Numéro de la commande chez le site (CreateFromExternalNoCdeClient).</summary>
		public void SetExternalNo(int noExterne)
		{
			_Entete["no_externe"] = (long)noExterne;
		}

		/// <summary>Numéro de la commande (code_ent) donné par le site ; sans lui, Sauvegarde en donne un.</summary>
		public void SetCodeEnt(string codeEnt)
		{
			_Entete["code_ent"] = Convert.ToInt64(codeEnt);
		}

		public void SetClient(InfosClient client)
		{
			_Entete["no_membre"] = Convert.ToInt64(client.NoMembre);
		}

		public void SetAdresseLivraison(InfosAdresse adresse)
		{
			if (_AdresseLivraison == null)
				_AdresseLivraison = NouvelleLigne("si_entcde_adr_liv");
			Lie(_AdresseLivraison, "no_adresses", Convert.ToInt64(adresse.NoAdresse));
		}

		public void SetAdresseFacturation(InfosAdresse adresse)
		{
			Lie(_Entete, "no_adresses", Convert.ToInt64(adresse.NoAdresse));
		}

		/// <summary>
		/// Fixe la quantité commandée (et les prix) du produit dans la taille : l'article du magasin du site. Une quantité
		/// nulle garde le détail déjà commandé à 0, et n'en crée pas.
		/// </summary>
		public void FixeQte(InfosProduit produit, InfosTaille taille, int qte, DetailLigneCommandeClient.DetailCommandeClientArgs args)
		{
			// Every check runs before anything changes, so a refused call leaves the commande
			// untouched.
			if (!IsModifiable)
				throw new LException("La commande {0} n'est plus modifiable !", NoCde);
			if (taille == null)
				throw new LException("La taille demandée pour le produit {0} est introuvable !", produit.NoCritmod);
			if (qte < 0)
				throw new LException("La quantité commandée du produit {0} ne peut pas être négative ({1}) !", produit.NoCritmod, qte);
			string noArticle = produit.GetNoArticle(taille.NoLibTaille);
			if (noArticle == null)
				throw new LException("Le produit {0} en taille {1} n'existe pas dans le magasin {2} !", produit.NoCritmod, taille.NoLibTaille, _Site.Magasin.NoMagasin);

			// There is one line per product (no_critmod) and one detail per article in it. An
			// existing pair is updated, never duplicated.
			Ligne ligne = _Lignes.FirstOrDefault(l => l.NoCritmod == produit.NoCritmod);
			DetailLigneCommandeClient detail = ligne == null ? null : ligne.Details.FirstOrDefault(d => d.NoArticle == noArticle);
			if (detail == null)
			{
				// A quantity of 0 for an article never ordered adds nothing. For an existing
				// detail, it sets qte_cde to 0 and keeps the row.
				if (qte == 0)
					return;
				if (ligne == null)
				{
					ligne = new Ligne(NouvelleLigne("si_ligcdecli"));
					ligne.Table["no_critmod"] = Convert.ToInt64(produit.NoCritmod);
					_Lignes.Add(ligne);
				}
				detail = new DetailLigneCommandeClient(noArticle);
				ligne.Details.Add(detail);
			}
			detail.FixeQte(qte, args);
		}

		/// <summary>
		/// La commande est confirmée par le site : elle est à préparer.
		/// </summary>
		public void Confirme(ContexteMetier ctx)
		{
			if (_Entete["date_annulation"] != null)
				throw new LException("La commande {0} est annulée : elle ne peut pas être confirmée !", NoCde);
			// Only EnCours moves to Confirmee. A second call, or a call after Soldee, changes and
			// logs nothing.
			if (Etat == EtatCdeClient.EnCours)
			{
				Etat = EtatCdeClient.Confirmee;
				ctx.Logs.DoChange("Commande {0} confirmée", NoCde);
			}
		}

		/// <summary>
		/// Confie la commande à ce profil, quel que soit celui qui l'a ; null : à personne.
		/// </summary>
		public void ForceAffecteCommande(InfosProfil profil)
		{
			_Entete["no_profil_affecte"] = profil == null ? (object)null : Convert.ToInt64(profil.NoProfil);
		}

		/// <summary>
		/// Annule ce qui n'a pas été expédié ; la commande ne réserve plus de stock (date_annulation du jour).
		/// </summary>
		public void Annulation(ContexteMetier ctx)
		{
			if (Etat == EtatCdeClient.Soldee)
				throw new LException("La commande {0} est soldée : elle ne peut plus être annulée !", NoCde);
			// Every detail is re-annulled on each call. date_annulation and the log are set only
			// the first time.
			foreach (DetailLigneCommandeClient detail in Details)
				detail.Annule();
			if (_Entete["date_annulation"] == null)
			{
				_Entete["date_annulation"] = DateTime.Today;
				ctx.Logs.DoChange("Commande {0} annulée", NoCde);
			}
		}

		/// <summary>
		/// La commande est vendue : ce qui n'a pas été annulé est livré et la commande est soldée.
		/// </summary>
		public void Vente(ContexteMetier ctx)
		{
			if (_Entete["date_annulation"] != null)
				throw new LException("La commande {0} est annulée : elle ne peut pas être vendue !", NoCde);
			// Each detail ships whatever was not cancelled, so a part annulled earlier stays
			// annulled.
			foreach (DetailLigneCommandeClient detail in Details)
				detail.Vend();
			if (Etat != EtatCdeClient.Soldee)
			{
				Etat = EtatCdeClient.Soldee;
				ctx.Logs.DoChange("Commande {0} vendue", NoCde);
			}
		}

		/// <summary>
		/// Ajoute un règlement (si_modreg) du mode de règlement noReglement ; un montant négatif est un remboursement.
		/// </summary>
		public void AddReglement(ContexteMetier ctx, string noReglement, decimal montant, string transactionId)
		{
			// The payment is held until Sauvegarde, which links it to the commande's number.
			TClassTable reglement = NouvelleLigne("si_modreg");
			reglement["no_reglement"] = Convert.ToInt64(noReglement);
			reglement["rg"] = montant;
			reglement["date_reg"] = DateTime.Now;
			reglement["transacid"] = transactionId;
			_Reglements.Add(reglement);
			ctx.Logs.DoChange("Règlement de {0} (mode {1}) sur la commande {2}", montant, noReglement, NoCde);
		}

		/// <summary>
		/// Le bon règle déjà une partie de la commande.
		/// </summary>
		public bool EstPayeeParBon(long noBon)
		{
			return _Reglements.Any(r => r["no_bon"] != null && Convert.ToInt64(r["no_bon"]) == noBon);
		}

		/// <summary>
		/// Le bon règle ce montant de la commande : son règlement (si_modreg.no_bon) est ajouté, ou son montant changé s'il
		/// y est déjà ; un bon nouvellement utilisé est compté comme rendu (bon.n_retour) à l'enregistrement.
		/// </summary>
		public void PaieParBon(long noBon, decimal montant)
		{
			// A bon has at most one payment. A second call changes the amount instead of adding a
			// payment, and the bon is queued for n_retour only once.
			TClassTable reglement = _Reglements.FirstOrDefault(r => r["no_bon"] != null && Convert.ToInt64(r["no_bon"]) == noBon);
			if (reglement == null)
			{
				reglement = NouvelleLigne("si_modreg");
				reglement["no_bon"] = noBon;
				reglement["date_reg"] = DateTime.Now;
				_Reglements.Add(reglement);
				_BonsAUtiliser.Add(noBon);
			}
			// The null test makes a montant of 0 still get written, since Nombre reads a null rg
			// as 0.
			if (Nombre(reglement, "rg") != montant || reglement["rg"] == null)
				reglement["rg"] = montant;
		}

		/// <summary>
		/// La carte de fidélité du client s'applique à la commande.
		/// </summary>
		public void UtiliseCarte(long noCarte)
		{
			Lie(_Entete, "no_carte", noCarte);
		}

		/// <summary>La réservation que reprend la commande (UtiliseReservation) ; null s'il n'y en a pas.</summary>
		public string NoReservation
		{
			get { return _Entete["no_resa"] == null ? null : Convert.ToString(_Entete["no_resa"]); }
		}

		/// <summary>
		/// La commande reprend la réservation : à l'enregistrement, la réservation est soldée (elle ne réserve plus de
		/// stock, la commande le fait).
		/// </summary>
		public void UtiliseReservation(long noReservation)
		{
			// Passing the current reservation again queues nothing. A different one replaces it
			// and is queued to be soldée.
			if (NoReservation != noReservation.ToString())
			{
				_Entete["no_resa"] = noReservation;
				_ReservationASolder = noReservation;
			}
		}

		/// <summary>
		/// Enregistre la commande en une transaction : entête (avec un numéro code_ent s'il n'en a pas), adresse de
		/// livraison, lignes, détails, règlements, bons utilisés, réservation reprise. Rend les numéros des lignes créées.
		/// </summary>
		public NoReturns Sauvegarde(ContexteMetier ctx)
		{
			NoReturns retours = new NoReturns();
			IDbConnection connection = ctx.SqlConnection;
			using (IDbTransaction transaction = connection.BeginTransaction())
			{
				// The date is fixed before code_ent, because the sequence is counted within its
				// year.
				if (_Entete["date_cde"] == null)
					DateCde = DateTime.Now;
				if (_Entete["code_ent"] == null)
				{
					// code_ent = sequence << 14 | magasin. The sequence is the highest one for the
					// same typecommande, year and magasin, plus 1, starting at 1. Example: magasin
					// 7 with highest sequence 41 gives 42 << 14 | 7 = 688135.
					long magasin = Convert.ToInt64(_Entete["no_magasin"]) & ((1L << BitsMagasin) - 1);
					long sequence = ctx.SqlQueryScalar(string.Format("SELECT COALESCE(MAX(code_ent >> {0}), 0) + 1 FROM si_entcdecli WHERE typecommande = {1} AND date_cde_year = {2} AND (code_ent & {3}) = {4}",
						BitsMagasin, Convert.ToInt32(_Entete["typecommande"]), DateCde.Year, (1L << BitsMagasin) - 1, magasin), 1L);
					_Entete["code_ent"] = (sequence << BitsMagasin) | magasin;
				}

				// The address is saved first, so its new key can be set on the entête before the
				// entête is written.
				if (_AdresseLivraison != null)
				{
					Enregistre(_AdresseLivraison, connection, transaction, retours);
					Lie(_Entete, "no_si_entcde_adr_liv", _AdresseLivraison["no_si_entcde_adr_liv"]);
				}
				// The entête is saved before the lines and payments, which take its key.
				Enregistre(_Entete, connection, transaction, retours);
				foreach (Ligne ligne in _Lignes)
				{
					// Lie leaves rows whose link is unchanged unmodified, so they are not
					// rewritten.
					Lie(ligne.Table, "no_si_entcdecli", _Entete["no_si_entcdecli"]);
					Enregistre(ligne.Table, connection, transaction, retours);
					foreach (DetailLigneCommandeClient detail in ligne.Details)
					{
						Lie(detail.Table, "no_si_ligcdecli", ligne.Table["no_si_ligcdecli"]);
						Enregistre(detail.Table, connection, transaction, retours);
					}
				}
				foreach (TClassTable reglement in _Reglements)
				{
					Lie(reglement, "no_si_entcdecli", _Entete["no_si_entcdecli"]);
					Enregistre(reglement, connection, transaction, retours);
				}
				foreach (long noBon in _BonsAUtiliser)
				{
					// A missing bon throws, and the transaction is disposed without Commit, so
					// nothing from this Sauvegarde is written.
					TClassTable bon = LigneExistante(connection, "bon", "no_bon = " + noBon);
					if (bon == null)
						throw new LException("Le bon {0} est introuvable !", noBon);
					// A null n_retour counts as 0.
					bon["n_retour"] = (bon["n_retour"] == null ? 0 : Convert.ToInt32(bon["n_retour"])) + 1;
					bon.Sauvegarde(connection, transaction);
				}
				// Only a reservation set since the last Sauvegarde is soldée, and only once.
				if (_ReservationASolder != null)
				{
					TClassTable reservation = LigneExistante(connection, "si_entcdecli", "no_si_entcdecli = " + _ReservationASolder);
					if (reservation == null)
						throw new LException("La réservation {0} est introuvable !", _ReservationASolder);
					reservation["etat"] = EtatCdeClient.Soldee;
					reservation.Sauvegarde(connection, transaction);
				}
				transaction.Commit();
			}
			// These are cleared only after Commit. If an exception occurs, they stay queued for
			// the next Sauvegarde.
			_BonsAUtiliser.Clear();
			_ReservationASolder = null;

			// Every table this method may write is reported to the cache as changed.
			foreach (string table in new[] { "si_entcde_adr_liv", "si_entcdecli", "si_ligcdecli", "si_detcdecli", "si_modreg", "bon" })
				ctx.CacheStore.TableChanged(table);
			return retours;
		}

		private static void Enregistre(TClassTable table, IDbConnection connection, IDbTransaction transaction, NoReturns retours)
		{
			// Creation is read before saving. Only rows that were new go into retours, with the
			// key read after the save.
			bool creation = table.Creation;
			table.Sauvegarde(connection, transaction);
			if (creation)
				retours.Add(table.RefTable.Table, Convert.ToString(table[table.RefTable.Cle]));
		}

		private static TClassTable NouvelleLigne(string table)
		{
			TClassTable ligne = new TClassTable(null, new TRefTable(table), null);
			// New rows start with quarantaine 0, so the loads that filter on quarantaine = 0 find
			// them.
			ligne["quarantaine"] = 0;
			return ligne;
		}

		/// <summary>
		/// La ligne de la table qui remplit la condition ; null s'il n'y en a pas.
		/// </summary>
		private static TClassTable LigneExistante(IDbConnection connection, string table, string condition)
		{
			TClassTable ligne = new TClassTable(null, new TRefTable(table), null);
			ligne.Load(connection, condition);
			// A row still in creation after Load means no row met the condition.
			return ligne.Creation ? null : ligne;
		}

		private static List<string> Numeros(ProgressTraitment traitment, IDbConnection connection, string sql)
		{
			List<string> numeros = new List<string>();
			new SQLDirectReader(connection, sql).OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
			{
				while (result.DataReader.Read())
					numeros.Add(result.DataReader.GetString(0));
			}).Execute(traitment);
			return numeros;
		}

		/// <summary>
		/// Donne la valeur à la colonne si elle en a une autre (une ligne inchangée n'est pas réécrite).
		/// </summary>
		private static void Lie(TClassTable table, string colonne, object valeur)
		{
			// Values are compared as strings, so an int 5 and a long 5 count as equal and the row
			// stays unchanged.
			if (table[colonne] == null || Convert.ToString(table[colonne]) != Convert.ToString(valeur))
				table[colonne] = valeur;
		}

		private static decimal Nombre(TClassTable table, string colonne)
		{
			// A null column reads as 0.
			return table[colonne] == null ? 0 : Convert.ToDecimal(table[colonne]);
		}
	}
}
