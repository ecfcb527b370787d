namespace sydaZo.Importation.Requests
{
	using System;
	using System.Data;
	using System.Text;

	using ralrifen_Clients;
	using sydaZo.GestionCdes;
	using sydaZo.GestionCdes.Enums;

	using RepCommon;

	using InfosReaders;

	using TemplateObjet;

	using RepMetier;

	using LoadResources;

	using RepGestionSQL;

	using RepGestionBase;
	using RepGestionBase.Replication;

	/// <summary>
	/// Une requête d'un site ne peut pas être appliquée : donnée manquante, invalide ou introuvable.
	/// </summary>
	public class SOAPException : Exception
	{
		/// <summary>
		/// Carries a message meant for the site; it is thrown for every refused value, so callers
		/// can tell a rejected request from other failures.
		/// </summary>
		public SOAPException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Requête qui porte sur une commande existante, désignée par IdCde (son numéro, ou celui du site avec IsIdExternal) :
	/// Process la charge, y applique ProcessWithinCde et l'enregistre. Dans une SOAPRequestCreateCde, la requête
	/// s'applique à la commande créée ou modifiée (ses IdCde et IdSite ne servent pas).
	/// </summary>
	[Obsolete]
	public abstract class SOAPRequestWithinCde : SOAPRequest
	{
		public string IdCde = "";
		public bool IsIdExternal;
		public string IdSite = "";

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		/// <summary>
		/// Gets the order already loaded and a pooled connection that Process returns to the pool
		/// right after this call, so the connection must not be kept. The caller saves the order;
		/// an exception here means nothing is saved.
		/// </summary>
		public abstract void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection);

		public override string Process(ContexteMetier Context, StringBuilder ReturnMsg)
		{
			this._AssureIsANo("IdCde", IdCde);

			CommandeClient Cde;
			// IsIdExternal chooses the lookup: false reads IdCde as the internal order number,
			// true as the number the site gave the order.
			if (this.IsIdExternal == false)
				Cde = CommandeClient.CreateFromNoCdeClient(Context.ProgressTraitment, Context.Pool, Context.UserParams, IdCde);
			else
				Cde = CommandeClient.CreateFromExternalNoCdeClient(Context.ProgressTraitment, Context.Pool, Context.UserParams, IdCde);

			if (Cde == null)
				throw new SOAPException(LoadPack.StringFormat("La commande client {0} est introuvable dans la base !", IdCde));
			// The site check is skipped when no IdSite was set or the order has no site, so such
			// orders accept a request from any site.
			if (IdSite != "" && Cde.SiteInternet != null && Cde.SiteInternet.NoSite != IdSite)
				throw new SOAPException(LoadPack.StringFormat("La commande client {0} n'est pas une commande du site {1} !", IdCde, IdSite));

			// The connection goes back to the pool in the finally block even when ProcessWithinCde
			// throws. The save below runs only after a successful call.
			IDbConnection sqlconn = Context.Pool.GetConnection(Context.ProgressTraitment);
			try
			{
				this.ProcessWithinCde(Cde, Context, sqlconn);
			}
			finally
			{
				Context.Pool.Delock(sqlconn);
			}

			Cde.Sauvegarde(Context);

			ReturnMsg.Append("<CdeCli>");
			ReturnMsg.Append(Cde.NoCde);
			ReturnMsg.Append("</CdeCli>");

			// The internal number is returned even when the order was found by its external
			// number.
			return Cde.NoCde;
		}
	}

	/// <summary>
	/// Crée ou met à jour un client (membre) : désigné par NoMembre, sinon par son e-mail (OldMail, avant un changement,
	/// sinon Mail). Un nouveau client est rattaché au magasin du site (sa famille et son adresse principale, dans le pays
	/// du magasin). Les champs vides (ou absents, pour Sexe et Newsletter) ne changent rien. Rend le numéro du client.
	/// </summary>
	[Obsolete]
	public class SOAPRequestMembre : SOAPRequest
	{
		public string IdSite = "";
		public string NoMembre = "";
		public string Nom = "";
		public string Prenom = "";
		public string Mail = "";
		public string OldMail = "";
		public string MotDePasse = "";
		public string Ident = "";
		public Sexe? Sexe;
		public bool? Newsletter;

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		public override string HumanName()
		{
			return LoadPack.Translate("Client");
		}

		public override string Process(ContexteMetier Context, StringBuilder ReturnMsg)
		{
			this._AssureIsANo("IdSite", IdSite);

			ConfigSiteInternet MonSite = ConfigSiteInternet.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdSite);
			if (MonSite == null)
				throw new SOAPException(LoadPack.StringFormat("Le site {0} n'existe pas !", IdSite));

			MetierClient moncli;
			if (NoMembre != "")
			{
				this._AssureIsANo("NoMembre", NoMembre);

				moncli = MetierClient.LoadFromClient(Context, Convert.ToInt64(NoMembre), null);
				// IsCreation means no client has that number. A pushed request creates the client
				// under the sender's number so both sides keep the same one; any other request is
				// refused.
				if (moncli.IsCreation())
				{
					if (this.IsFromPush == false)
						throw new SOAPException(LoadPack.StringFormat("Le client {0} est introuvable !", NoMembre));

					moncli = MetierClient.CreerAvecNumeroInterne(Convert.ToInt64(NoMembre));
				}
			}
			else
			{
				string MailRecherche = (OldMail != "" ? OldMail : Mail).Trim().ToLower();
				if (MailRecherche == "")
					throw new SOAPException(LoadPack.Translate("Ni l'email, ni le numéro de client ne sont renseignés !"));

				string NoTrouve = null;
				// Quarantined clients are ignored. Among duplicates, clients with a password come
				// first, then the lowest number; LIMIT 1 keeps a single row.
				SQLDirectReader MailReader = new SQLDirectReader(Context.Pool, string.Format("SELECT m.no_membre FROM membre AS m WHERE lower(trim(m.mail)) = '{0}' AND m.quarantaine = 0 ORDER BY (COALESCE(m.motdepasse, '') <> '') DESC, m.no_membre LIMIT 1", StringSQL.AddSlash(MailRecherche)));
				MailReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
				{
					while (SqlDataResult.DataReader.Read())
					{
						Reader.CancelCheck();
						NoTrouve = SqlDataResult.DataReader.GetString(0);
					}
				};
				MailReader.Execute(Context.ProgressTraitment);

				// No match yields a new client, created when it is saved.
				moncli = NoTrouve == null ? new MetierClient() : MetierClient.LoadFromClient(Context, Convert.ToInt64(NoTrouve), null);
			}

			// Only a new client gets the site's store family and country; an existing client keeps
			// its own.
			if (moncli.IsCreation())
			{
				moncli.SetFamilleClientNoMagasin(Convert.ToInt64(MonSite.Magasin.NoMagasin));
				if (MonSite.Magasin.NoPays != null)
					moncli.SetAdressesNoPays(Convert.ToInt64(MonSite.Magasin.NoPays));
			}

			// An empty field leaves the stored value unchanged, so this request cannot clear a
			// field. TruncField cuts to the column length and ends with '…'.
			if (Nom != "")
				moncli.SetMembreNom(Context.TruncField(Nom.Trim(), "membre", "nom", '…'));
			if (Prenom != "")
				moncli.SetMembrePrenom(Context.TruncField(Prenom.Trim(), "membre", "prenom", '…'));
			if (Mail != "")
				moncli.SetMembreMail(Context.TruncField(Mail.Trim().ToLower(), "membre", "mail", '…'));
			// The password is stored as sent, neither trimmed nor truncated.
			if (MotDePasse != "")
				moncli.SetMembreMotDePasse(MotDePasse);
			if (Ident != "")
				moncli.SetMembreIdent(Context.TruncField(Ident.Trim(), "membre", "ident", '…'));
			if (this.Sexe.HasValue)
				moncli.SetMembreSexe(this.Sexe.Value);
			if (this.Newsletter.HasValue)
				moncli.SetMembreNewsletter(this.Newsletter.Value);

			moncli.Sauvegarde(Context, true);

			string No = moncli.GetMembreNoMembre().ToString();

			ReturnMsg.Append("<NoMembre>");
			ReturnMsg.Append(No);
			ReturnMsg.Append("</NoMembre>");

			return No;
		}
	}

	/// <summary>
	/// Visite d'un client sur le site : la date et l'adresse IP de sa dernière visite (si_visite, une ligne par client
	/// et par site). Rend le numéro de la ligne.
	/// </summary>
	[Obsolete]
	public class SOAPRequestVisit : SOAPRequest
	{
		public string IdSite = "";
		public string NoMembre = "";
		public string IP = "";
		public string SQLDateTime = "";

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		public override string HumanName()
		{
			return LoadPack.Translate("Visite");
		}

		public override string Process(ContexteMetier Context, StringBuilder ReturnMsg)
		{
			this._AssureIsANo("IdSite", IdSite);
			this._AssureIsANo("NoMembre", NoMembre);

			if (ConfigSiteInternet.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdSite) == null)
				throw new SOAPException(LoadPack.StringFormat("Le site {0} n'existe pas !", IdSite));
			if (InfosClient.CreateFromNo(Context.ProgressTraitment, Context.Pool, NoMembre) == null)
				throw new SOAPException(LoadPack.StringFormat("Le client {0} est introuvable !", NoMembre));

			Fields Champs = new Fields();
			Champs.Add(new Field("no_si_site", Convert.ToInt64(IdSite)));
			Champs.Add(new Field("no_membre", Convert.ToInt64(NoMembre)));
			// An empty date records the visit at the current time.
			Champs.Add(new Field("date_visite", StringSQL.FormatSQLDateTime(SOAPDates.DateOuMaintenant(SQLDateTime))));
			Champs.Add(new Field("ip", Context.TruncField(IP, "si_visite", "ip", '…')));

			// When the save returns no number for si_visite, the existing row for this site and
			// client is read back instead.
			string No = this.ExtractNoFromReturn(this.TraitmentInstruction(Context, new InstInsToUpdate("si_visite", Champs)), "si_visite");
			if (No == null)
				No = Context.SqlQueryScalar<string>(string.Format("SELECT no_si_visite FROM si_visite WHERE no_si_site = {0} AND no_membre = {1}", Convert.ToInt64(IdSite), Convert.ToInt64(NoMembre)), null);

			return No;
		}
	}

	/// <summary>
	/// Avis d'un client sur un modèle (si_userrating, un avis par client, modèle et site : un nouvel avis remplace le
	/// précédent). L'avis est publié tout de suite quand le site modère après publication (FlagsConfigSite.RatingPostModeration),
	/// sinon il attend la modération. Rend le numéro de l'avis.
	/// </summary>
	[Obsolete]
	public class SOAPRequestUserRating : SOAPRequest
	{
		public string IdSite = "";
		public string NoMembre = "";
		public string NoModele = "";
		public int Rate;
		public string Libelle = "";
		public string Avis = "";
		public string SQLDateTime = "";

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		public override string HumanName()
		{
			return LoadPack.Translate("Avis client");
		}

		public override string Process(ContexteMetier Context, StringBuilder ReturnMsg)
		{
			this._AssureIsANo("IdSite", IdSite);
			this._AssureIsANo("NoMembre", NoMembre);
			this._AssureIsANo("NoModele", NoModele);

			ConfigSiteInternet MonSite = ConfigSiteInternet.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdSite);
			if (MonSite == null)
				throw new SOAPException(LoadPack.StringFormat("Le site {0} n'existe pas !", IdSite));
			if (InfosClient.CreateFromNo(Context.ProgressTraitment, Context.Pool, NoMembre) == null)
				throw new SOAPException(LoadPack.StringFormat("Le client {0} est introuvable !", NoMembre));
			if (Context.SqlQueryScalar(string.Format("SELECT COUNT(*) FROM modele WHERE quarantaine = 0 AND no_modele = {0}", Convert.ToInt64(NoModele)), 0L) == 0)
				throw new SOAPException(LoadPack.StringFormat("Le modèle {0} est introuvable !", NoModele));

			// Both flags are required: with ratings disabled, a rating is stored unpublished even
			// under post-moderation.
			bool Publie = (MonSite.Flags & FlagsConfigSite.RatingEnabled) != 0 && (MonSite.Flags & FlagsConfigSite.RatingPostModeration) != 0;

			Fields Champs = new Fields();
			Champs.Add(new Field("no_si_site", Convert.ToInt64(IdSite)));
			Champs.Add(new Field("no_modele", Convert.ToInt64(NoModele)));
			Champs.Add(new Field("no_membre", Convert.ToInt64(NoMembre)));
			Champs.Add(new Field("date_rating", StringSQL.FormatSQLDateTime(SOAPDates.DateOuMaintenant(SQLDateTime))));
			// Rate is stored as sent, with no range check here.
			Champs.Add(new Field("rate", Rate));
			Champs.Add(new Field("libelle", Context.TruncField(Libelle.Trim(), "si_userrating", "libelle", '…')));
			Champs.Add(new Field("avis", Avis.Trim()));
			Champs.Add(new Field("published", Publie ? 1 : 0));

			// When the save returns no number, the rating's row is read back by site, model and
			// client, which identify it.
			string No = this.ExtractNoFromReturn(this.TraitmentInstruction(Context, new InstInsToUpdate("si_userrating", Champs)), "si_userrating");
			if (No == null)
				No = Context.SqlQueryScalar<string>(string.Format("SELECT no_si_userrating FROM si_userrating WHERE no_si_site = {0} AND no_modele = {1} AND no_membre = {2}", Convert.ToInt64(IdSite), Convert.ToInt64(NoModele), Convert.ToInt64(NoMembre)), null);

			return No;
		}
	}

	/// <summary>
	/// Règlement d'une partie de la commande par un bon (bon d'achat, avoir, cadeau) : Montantx100, ou tout le montant du
	/// bon s'il n'est pas donné. Le bon doit être valide et au client de la commande (ou à personne) ; une fois utilisé
	/// (bon.n_retour), seule la commande qui l'utilise peut encore en changer le montant.
	/// </summary>
	[Obsolete]
	public class SOAPRequestUseBon : SOAPRequestWithinCde
	{
		public string NoBon = "";
		/// <summary>
		/// -1 means "not given": the whole value of the bon is used. 0 is refused below.
		/// </summary>
		public int Montantx100 = -1;

		public override string HumanName()
		{
			return LoadPack.Translate("Utilisation d'un bon");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			this._AssureIsANo("NoBon", NoBon);
			long No = Convert.ToInt64(NoBon);

			bool Trouve = false;
			decimal MontantBon = 0;
			string NoMembreBon = null;
			int NbRetours = 0;
			DateTime Validite = DateTime.MaxValue;

			SQLDirectReader BonReader = new SQLDirectReader(SqlConnection, string.Format("SELECT b.montant, b.no_membre, b.n_retour, b.date_validite FROM bon AS b WHERE b.quarantaine = 0 AND b.no_bon = {0}", No));
			BonReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					Trouve = true;
					MontantBon = SqlDataResult.DataReader.GetDecimal(0);
					NoMembreBon = SqlDataResult.DataReader.GetString(1);
					NbRetours = SqlDataResult.DataReader.GetInt32(2);
					if (!SqlDataResult.DataReader.IsDBNull(3))
						Validite = SqlDataResult.DataReader.GetDateTime(3);
				}
			};
			BonReader.Execute(Context.ProgressTraitment);

			if (Trouve == false)
				throw new SOAPException(LoadPack.StringFormat("Le bon {0} est introuvable !", NoBon));
			// A bon with no owner can be used by any client; a bon with an owner only by that
			// client.
			if (NoMembreBon != null && NoMembreBon != CurrentCde.NoMembre)
				throw new SOAPException(LoadPack.StringFormat("Le bon {0} n'appartient pas au client de la commande !", NoBon));
			// A bon already paying this order skips the used and expiry checks, so its amount can
			// be changed again on a later request.
			if (CurrentCde.EstPayeeParBon(No) == false)
			{
				if (NbRetours >= 1)
					throw new SOAPException(LoadPack.StringFormat("Le bon {0} a déjà été utilisé !", NoBon));
				// An unset validity date stays at DateTime.MaxValue and never expires. A bon is
				// still accepted on its validity day.
				if (Validite < DateTime.Today)
					throw new SOAPException(LoadPack.StringFormat("Le bon {0} n'est plus valable depuis le {1:d} !", NoBon, Validite));
			}

			// Hundredths to currency: 1250 gives 12.50.
			decimal Montant = this.Montantx100 >= 0 ? this.Montantx100 / 100.0m : MontantBon;
			if (Montant <= 0)
				throw new SOAPException(LoadPack.StringFormat("Le montant réglé par le bon {0} doit être renseigné !", NoBon));
			// A bon whose value is not positive sets no ceiling on the amount.
			if (MontantBon > 0 && Montant > MontantBon)
				throw new SOAPException(LoadPack.StringFormat("Le montant réglé par le bon {0} ({1}) dépasse sa valeur ({2}) !", NoBon, Montant, MontantBon));

			CurrentCde.PaieParBon(No, Montant);
		}
	}

	/// <summary>
	/// La carte de fidélité du client s'applique à la commande (si_entcdecli.no_carte). La carte doit être valide et au
	/// client de la commande.
	/// </summary>
	[Obsolete]
	public class SOAPRequestUseCC : SOAPRequestWithinCde
	{
		public string NoCarte = "";

		public override string HumanName()
		{
			return LoadPack.Translate("Utilisation d'une carte de fidélité");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			this._AssureIsANo("NoCarte", NoCarte);

			bool Trouve = false;
			string NoMembreCarte = null;
			DateTime Validite = DateTime.MaxValue;

			SQLDirectReader CarteReader = new SQLDirectReader(SqlConnection, string.Format("SELECT c.no_membre, c.date_validite FROM carte AS c WHERE c.quarantaine = 0 AND c.no_carte = {0}", Convert.ToInt64(NoCarte)));
			CarteReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					Trouve = true;
					NoMembreCarte = SqlDataResult.DataReader.GetString(0);
					if (!SqlDataResult.DataReader.IsDBNull(1))
						Validite = SqlDataResult.DataReader.GetDateTime(1);
				}
			};
			CarteReader.Execute(Context.ProgressTraitment);

			if (Trouve == false)
				throw new SOAPException(LoadPack.StringFormat("La carte {0} est introuvable !", NoCarte));
			// No ownerless case here, unlike bons: the card's owner must be the order's client.
			if (NoMembreCarte != CurrentCde.NoMembre)
				throw new SOAPException(LoadPack.StringFormat("La carte {0} n'appartient pas au client de la commande !", NoCarte));
			// A card is still accepted on its validity day; no date means no expiry.
			if (Validite < DateTime.Today)
				throw new SOAPException(LoadPack.StringFormat("La carte {0} n'est plus valable depuis le {1:d} !", NoCarte, Validite));

			CurrentCde.UtiliseCarte(Convert.ToInt64(NoCarte));
		}
	}

	/// <summary>
	/// La commande reprend une réservation du client (une commande de type Réservation, IdResa) : la réservation est
	/// soldée, la commande réserve le stock à sa place.
	/// </summary>
	[Obsolete]
	public class SOAPRequestUseResa : SOAPRequestWithinCde
	{
		public string IdResa = "";

		public override string HumanName()
		{
			return LoadPack.Translate("Reprise d'une réservation");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			this._AssureIsANo("IdResa", IdResa);
			long No = Convert.ToInt64(IdResa);

			// An order already using this reservation is left as is, so the request can be sent
			// again harmlessly.
			if (CurrentCde.NoReservation == No.ToString())
				return;
			if (CurrentCde.NoCde == No.ToString())
				throw new SOAPException(LoadPack.StringFormat("La commande {0} ne peut pas se reprendre elle-même !", IdResa));

			bool Trouve = false;
			string NoMembreResa = null;
			int Type = -1;
			int Etat = 0;
			bool Annulee = false;

			// A cancellation counts only once its date is reached; a future cancellation date does
			// not block the takeover.
			SQLDirectReader ResaReader = new SQLDirectReader(SqlConnection, string.Format("SELECT r.no_membre, r.typecommande, r.etat, (r.date_annulation IS NOT NULL AND r.date_annulation <= CURRENT_DATE) FROM si_entcdecli AS r WHERE r.quarantaine = 0 AND r.no_si_entcdecli = {0}", No));
			ResaReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					Trouve = true;
					NoMembreResa = SqlDataResult.DataReader.GetString(0);
					Type = SqlDataResult.DataReader.GetInt32(1);
					Etat = SqlDataResult.DataReader.GetInt32(2);
					Annulee = SqlDataResult.DataReader.GetBoolean(3);
				}
			};
			ResaReader.Execute(Context.ProgressTraitment);

			// An order that exists but is not a reservation gets the same "not found" answer.
			if (Trouve == false || Type != (int)TypeCdeClient.Reservation)
				throw new SOAPException(LoadPack.StringFormat("La réservation {0} est introuvable !", IdResa));
			if (NoMembreResa != CurrentCde.NoMembre)
				throw new SOAPException(LoadPack.StringFormat("La réservation {0} n'appartient pas au client de la commande !", IdResa));
			if (Annulee || Etat == (int)EtatCdeClient.Soldee)
				throw new SOAPException(LoadPack.StringFormat("La réservation {0} est annulée ou déjà soldée !", IdResa));

			CurrentCde.UtiliseReservation(No);
		}
	}

	/// <summary>
	/// La commande est vendue : ce qui n'en a pas été annulé est livré et elle est soldée.
	/// </summary>
	[Obsolete]
	public class SOAPRequestDoVte : SOAPRequestWithinCde
	{
		public override string HumanName()
		{
			return LoadPack.Translate("Vente d'une commande");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			CurrentCde.Vente(Context);
		}
	}

	/// <summary>
	/// Dates envoyées par les sites.
	/// </summary>
	static class SOAPDates
	{
		/// <summary>
		/// La date du texte SQL (YYYY-MM-DD[ HH:MM:SS]) ; maintenant quand le texte est vide. Une date illisible ou
		/// antérieure à 2008 est refusée.
		/// </summary>
		public static DateTime DateOuMaintenant(string SQLDateTime)
		{
			// A null or blank text means "now", so a site may omit the date.
			if (SQLDateTime == null || SQLDateTime.Trim() == "")
				return DateTime.Now;

			DateTime Date = StringSQL.FromSQLDateTime(SQLDateTime.Trim());
			// The year floor is the only check on the parsed value.
			if (Date.Year < 2008)
				throw new SOAPException(LoadPack.StringFormat("La date doit être correctement renseignée (> 2008, au format YYYY-MM-DD) : vous avez renseigné {0} !", SQLDateTime));
			return Date;
		}
	}
}
