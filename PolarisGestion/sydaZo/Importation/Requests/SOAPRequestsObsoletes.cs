/*
 * Turns an XML message into a list of request objects and applies each one to the business data,
 * creating, updating or quarantining a member's address, or creating or updating a customer order
 * with its detail lines, bons, CCs and reservation. Each request checks its identifiers with
 * _AssureIsANo, looks up the records it needs through SQL readers, changes them through business
 * objects and saves them. A caller can hand a site number in through SetIdSite before calling
 * Process. Process returns the number of the record it touched, and may append XML to ReturnMsg.
 * The order request drives the requests that run inside an order, calling ProcessWithinCde on each
 * of them with one shared pooled connection.
 */
namespace sydaZo.Importation.Requests
{
	using System;
	using System.Xml.Serialization;
	using System.Drawing;
	using System.Text;
	using System.Data;

	using ralrifen_Clients;
	using sydaZo;
	using sydaZo.GestionCdes;
	using ralrifen_Ventes;
	using norroZo;

	using RepCommon;
	using RepCommon.Constantes;

	using InfosReaders;

	using TemplateObjet;
	using TemplateObjet.API;

	using RepMetier;

	using LoadResources;

	using System.Net.Mail;

	using RepGestionSQL;

	using RepGestionBase;
	using RepGestionBase.Replication;

	/// <summary>
	/// XmlSerializer can only read or write the derived types listed here through the base-typed
	/// Requests array, so any new request type needs its own XmlInclude.
	/// </summary>
	[XmlInclude(typeof(SOAPRequestMembre))]
	[XmlInclude(typeof(SOAPRequestVisit))]
	[XmlInclude(typeof(SOAPRequestAddress))]
	[XmlInclude(typeof(SOAPRequestCancelCde))]
	[XmlInclude(typeof(SOAPRequestCreateCde))]
	[XmlInclude(typeof(SOAPRequestConfirmCde))]
	[XmlInclude(typeof(SOAPRequestCdeDetail))]
	[XmlInclude(typeof(SOAPRequestUserRating))]
	[XmlInclude(typeof(SOAPRequestUseCC))]
	[XmlInclude(typeof(SOAPRequestUseBon))]
	[XmlInclude(typeof(SOAPRequestUseResa))]
	[XmlInclude(typeof(SOAPRequestDoVte))]
	[Obsolete]
	public class SOAPMsg : SerializableXml<SOAPMsg>
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to build the message.
		/// </summary>
		public SOAPMsg()
		{
		}

		/// <summary>
		/// Starts as an empty array, so a message with no requests gives zero items rather than
		/// null.
		/// </summary>
		public SOAPRequest[] Requests = new SOAPRequest[0];
	}

	/// <summary>
	/// Base of every request. Process does the work and returns a record number, and HumanName
	/// gives a translated label for the request kind.
	/// </summary>
	public abstract class SOAPRequest
	{
		/// <summary>
		/// Internal, so XmlSerializer ignores it and it is set only by code. When true, a number
		/// that is given but not found is kept for the new address or order instead of being
		/// rejected.
		/// </summary>
		internal bool IsFromPush;

		public abstract string Process(ContexteMetier Context, StringBuilder ReturnMsg);
		public abstract string HumanName();
		/// <summary>
		/// Accepts only strings that convert to a positive Int64. For example "12" passes, "0" or
		/// "-3" fail as not valid, and "abc" or a value too large for Int64 fail as not a number.
		/// </summary>
		protected void _AssureIsANo(string ParamName, string No)
		{
			if (No == "" || No == null)
				throw new SOAPException(LoadPack.StringFormat("Le paramètre {0} n'a pas été renseigné ou la donnée qu'il désigne est introuvable !", ParamName));
			else
			{
				try
				{
					if (Convert.ToInt64(No) <= 0)
						throw new SOAPException(LoadPack.StringFormat("Le numéro que vous avez fourni pour {0} n'est pas valide, vous avez spécifié : {1} !", ParamName, No));
				}
				catch (SOAPException)
				{
					// Rethrows the "not valid" error as it is, so the general catch below cannot
					// replace its message with the "must be a number" one.
					throw;
				}
				catch
				{
					throw new SOAPException(LoadPack.StringFormat("{0} doit être un numéro, vous avez spécifié : {1} !", ParamName, No));
				}
			}
		}

		/// <summary>
		/// Does nothing by default. Requests that carry an IdSite field override it to take the
		/// site from the caller.
		/// </summary>
		public virtual void SetIdSite(string IdSite) {}

		/// <summary>
		/// Returns null when the replicator gave no result, so callers get null rather than an
		/// exception.
		/// </summary>
		protected string ExtractNoFromReturn(NoReturns noReturns, string tableName)
		{
			if (noReturns == null)
				return null;

			return noReturns.ReturnNo_Interne(tableName);
		}

		/// <summary>
		/// Wraps a single instruction in a list so both overloads go through the same replicator
		/// call.
		/// </summary>
		protected NoReturns TraitmentInstruction(ContexteMetier Context, Instruction Instruction)
		{
			Instructions instructions = new Instructions();
			instructions.Add(Instruction);
			return this.TraitmentInstruction(Context, instructions);
		}

		protected NoReturns TraitmentInstruction(ContexteMetier Context, Instructions Instructions)
		{
			// An empty list returns null without calling the replicator. Otherwise the
			// instructions go out as a high-priority standard job.
			if (Instructions.Count == 0)
				return null;

			return Context.SendToReplicateur(Instructions, RepPriorities.High, JobTypes.Standard, null, false);
		}
	}

	/// <summary>
	/// Creates, updates or deletes a member's address. The address is found by number, or by its
	/// old label when no number is given.
	/// </summary>
	[Obsolete]
	public class SOAPRequestAddress : SOAPRequest
	{
		public string IdSite = "";
		public string NoAdresse = "";
		public bool Delete;
		public string NoMembre = "";
		public string EmailMembre = "";
		/// <summary>
		/// 0 means billing, and any other value means delivery.
		/// </summary>
		public int TypeAdresse;
		public string OldLibelle = "";
		public string Libelle = "";
		public string RaisonSociale = "";
		public string Adresse1 = "";
		public string Adresse2 = "";
		public string Adresse3 = "";
		public string CodePostal = "";
		public string Ville = "";
		public string NoPays = "";
		public string Tel = "";

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		public override string HumanName()
		{
			return LoadPack.Translate("Adresse");
		}

		public override string Process(ContexteMetier Context, System.Text.StringBuilder ReturnMsg)
		{
			// The site number must be a positive number even though this method never uses it
			// again.
			this._AssureIsANo("IdSite", IdSite);

			string Adresses_no_adresse_famille = "";
			MetierAdresses monadresse;

			// Deleting needs no member, so the member lookup runs only for a create or an update.
			if (Delete == false)
			{
				SQLDirectReader CustomerReader;
				// Without a member number, the member is found by lowercased email, and only among
				// members with a non-empty password.
				if (NoMembre == "")
					CustomerReader = new SQLDirectReader(Context.Pool, string.Format("SELECT m.no_membre, f.no_adresses FROM membre AS m LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) WHERE m.mail = '{0}' AND m.motdepasse <> ''", StringSQL.AddSlash(EmailMembre.ToLower())));
				else
				{
					this._AssureIsANo("NoMembre", NoMembre);

					CustomerReader = new SQLDirectReader(Context.Pool, string.Format("SELECT m.no_membre, f.no_adresses FROM membre AS m LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) WHERE m.no_membre = '{0}'", NoMembre));
				}

				CustomerReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
					delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
					{
						while (SqlDataResult.DataReader.Read())
						{
							Reader.CancelCheck();
							NoMembre = SqlDataResult.DataReader.GetString(0);
							// Keeps the number of the family group's address. It is matched below
							// when searching by label, and it is protected from deletion.
							Adresses_no_adresse_famille = SqlDataResult.DataReader.GetString(1) ?? "0";
						}
					}
					);

				CustomerReader.Execute(Context.ProgressTraitment);

				// An email lookup with no match leaves NoMembre empty, and processing stops here.
				if (NoMembre == "" || NoMembre == null)
					throw new SOAPException(LoadPack.Translate("Le client concerné par ce changement ou création d'adresse n'a pas été trouvé, ni par son numéro, ni par son email !"));
			}

			// Stays true until a lookup finds an existing address to work on.
			bool CreateAddress = true;
			if (NoAdresse == "")
			{
				// Searches the member's own addresses and the family address by case-insensitive
				// old label. When several rows match, the last one read wins.
				SQLDirectReader AddressReader = new SQLDirectReader(Context.Pool, string.Format("SELECT a.no_adresses FROM adresses AS a WHERE (a.no_membre = '{0}' OR a.no_adresses = '{1}') AND LOWER(a.libelle) = '{2}'", StringSQL.AddSlash(NoMembre ?? ""), Adresses_no_adresse_famille, StringSQL.AddSlash(OldLibelle.ToLower())));

				AddressReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
					delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
					{
						while (SqlDataResult.DataReader.Read())
						{
							Reader.CancelCheck();
							NoAdresse = SqlDataResult.DataReader.GetString(0);
							CreateAddress = false;
						}
					}
					);

				AddressReader.Execute(Context.Pool);
			}
			else
			{
				this._AssureIsANo("NoAdresse", NoAdresse);

				// A pushed number may not exist yet. The address is updated only if a row with
				// that number is found, and is otherwise created with that same number.
				if (this.IsFromPush)
				{
					SQLDirectReader AddressReader = new SQLDirectReader(Context.Pool, string.Format("SELECT a.no_adresses FROM adresses AS a WHERE a.no_adresses = '{0}'", NoAdresse));
				
					AddressReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
						delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							while (SqlDataResult.DataReader.Read())
							{
								Reader.CancelCheck();
								CreateAddress = false;
							}
						}
						);

					AddressReader.Execute(Context.ProgressTraitment);
				}
				else
					CreateAddress = false;
			}

			monadresse = null;
			if (CreateAddress == true)
			{
				// A delete that matched no existing address is an error.
				if (Delete == true)
					throw new SOAPException(LoadPack.Translate("Vous devez spécifier le numéro de l'adresse à effacer !"));

				if (this.IsFromPush == true && this.NoAdresse != null && this.NoAdresse != "")
					monadresse = MetierAdresses.CreerAvecNumeroInterne(Convert.ToInt64(this.NoAdresse));
				else
					monadresse = new MetierAdresses();

				monadresse.SetAdressesNoMembre(Convert.ToInt64(NoMembre));

				// TypeAdresse 0 gives a billing address, and any other value such as 1 or 2 gives
				// a delivery address.
				if (TypeAdresse == 0)
					monadresse.SetAdressesTypeAdresse(TypeAdresses.Facturation);
				else
					monadresse.SetAdressesTypeAdresse(TypeAdresses.Livraison);

				monadresse.SetAdressesMemo(LoadPack.Translate("Adresse renseignée par le client sur internet"));
			}
			else
			{
				monadresse = MetierAdresses.LoadFromAdresses(Context, Convert.ToInt64(NoAdresse));

				// IsCreation after loading means no row exists for that number.
				if (monadresse.IsCreation())
					throw new SOAPException(LoadPack.Translate("Impossible de trouver l'adresse indiquée !"));
				// An address with no member is a group address. Setting it to null sends updates
				// to the client record below and blocks deletion.
				if (monadresse.GetAdressesNoMembre() == null)
				{
					//Adresse groupe
					monadresse = null;
				}
			}

			if (Delete == false)
			{
				if (monadresse != null)
				{
					// TruncField cuts each value to its column length and marks the cut with '…'.
					// Address lines are trimmed and lowercased, and the city is lowercased.
					monadresse.SetAdressesLibelle(Context.TruncField(Libelle, "adresses", "libelle", '…'));
					if (RaisonSociale != "")
						monadresse.SetAdressesRaisonSociale(Context.TruncField(RaisonSociale, "adresses", "raisonsociale", '…'));
					monadresse.SetAdressesAdresse1(Context.TruncField(Adresse1.ToLower().Trim(), "adresses", "adresse1", '…'));
					monadresse.SetAdressesAdresse2(Context.TruncField(Adresse2.ToLower().Trim(), "adresses", "adresse2", '…'));
					monadresse.SetAdressesAdresse3(Context.TruncField(Adresse3.ToLower().Trim(), "adresses", "adresse3", '…'));
					monadresse.SetAdressesCodePostal(Context.TruncField(CodePostal, "adresses", "code_postal", '…'));
					monadresse.SetAdressesVille(Context.TruncField(Ville.ToLowerInvariant(), "adresses", "ville", '…'));
					// An empty NoPays keeps the address's current country.
					if (NoPays != "")
					{
						this._AssureIsANo("NoPays", NoPays);

						monadresse.SetAdressesNoPays(Convert.ToInt64(NoPays));
					}
					monadresse.SetAdressesTel1(StringSQL.PhoneNumberToSQL(Tel.Trim()));

					monadresse.Sauvegarde(Context, true);
				}
				else
				{
					// For a group address, the data is written into the client's own address
					// fields instead, so the shared address is left unchanged.
					MetierClient moncli = MetierClient.LoadFromClient(Context, Convert.ToInt64(NoMembre), null);
					
					if (RaisonSociale != "")
						moncli.SetAdressesRaisonSociale(Context.TruncField(RaisonSociale, "adresses", "raisonsociale", '…'));
					moncli.SetAdressesAdresse1(Context.TruncField(Adresse1.ToLower().Trim(), "adresses", "adresse1", '…'));
					moncli.SetAdressesAdresse2(Context.TruncField(Adresse2.ToLower().Trim(), "adresses", "adresse2", '…'));
					moncli.SetAdressesAdresse3(Context.TruncField(Adresse3.ToLower().Trim(), "adresses", "adresse3", '…'));
					moncli.SetAdressesCodePostal(Context.TruncField(CodePostal, "adresses", "code_postal", '…'));
					moncli.SetAdressesVille(Context.TruncField(Ville.ToLowerInvariant(), "adresses", "ville", '…'));

					if (NoPays != "")
					{
						this._AssureIsANo("NoPays", NoPays);

						moncli.SetAdressesNoPays(Convert.ToInt64(NoPays));
					}
					moncli.SetAdressesTel1(StringSQL.PhoneNumberToSQL(Tel.Trim()));

					// The country is loaded after NoPays may have changed, so the mobile check
					// below uses the new country.
					MetierPays mp = MetierPays.LoadFromPays(Context, moncli.GetAdressesNoPays().ToString());
					bool IsMobile = false;

					// Strips spaces and dots before the check, so " 06 12.34 " becomes "061234".
					// The stored phone keeps the raw Tel.
					string PhoneNoWhite = this.Tel.Trim().Replace(" ", "").Replace(".", "");

					if (PhoneNoWhite.Length > 0)
					{
						// The mobile check runs only when the country defines a mobile format. A
						// mobile number goes to Tel1, and any other number goes to Tel2.
						if (mp.GetPaysFormatTelMobile() != "")
							IsMobile = FormatString.IsPhone(PhoneNoWhite, Context.UserParams, mp.GetNoPays(), true);

						if (IsMobile == true)
							moncli.SetMembreTel1(this.Tel);
						else
							moncli.SetMembreTel2(this.Tel);
					}

					moncli.Sauvegarde(Context, false);
				}
			}
			else
			{
				// Deleting quarantines the row through the replicator rather than removing it.
				// Group addresses and the family address number are skipped.
				if (monadresse != null && NoAdresse != Adresses_no_adresse_famille)
					Context.SendToReplicateur(new InstructionQuarantaine("adresses", NoAdresse, TypeQuarantaine.Enable), RepPriorities.High, JobTypes.Standard, null, false);
			}

			// Returns the address number, which may have been filled in by the label lookup.
			return NoAdresse;
		}
	}

	/// <summary>
	/// Cancels the current order within the shared order processing.
	/// </summary>
	[Obsolete]
	public class SOAPRequestCancelCde : SOAPRequestWithinCde
	{
		public override string HumanName()
		{
			return LoadPack.Translate("Annulation d'une commande");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			CurrentCde.Annulation(Context);

			decimal ResteAPayer = CurrentCde.ResteAPayer;

			// A negative amount left to pay after cancelling means the customer paid too much, so
			// a settlement for that negative amount is added.
			if (ResteAPayer < 0)
				CurrentCde.AddReglement(Context, "32768", ResteAPayer, "rmb");
		}
	}

	/// <summary>
	/// Adds or updates one product line in the current order.
	/// </summary>
	[Obsolete]
	public class SOAPRequestCdeDetail : SOAPRequestWithinCde
	{
		public string NoCritmod = "";
		public string NoLibTaille = "";
		public int Qty;
		/// <summary>
		/// Prices are in hundredths, so 1999 stands for 19.99.
		/// </summary>
		public int PVUTTCNormalx100;
		public int PVUTTCx100;

		public override string HumanName()
		{
			return LoadPack.Translate("Détail d'une commande");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			this._AssureIsANo("NoCritmod", NoCritmod);
			this._AssureIsANo("NoLibTaille", NoLibTaille);

			// The product is looked up in the context of the order's website.
			InfosProduit art = InfosProduit.CreateFromNo(Context.ProgressTraitment, Context.Pool, CurrentCde.SiteInternet.NoSite, NoCritmod);
			
			if (art == null)
				throw new SOAPException(LoadPack.Translate("Tous les articles de la commande ne sont pas trouvables dans la base !"));

			InfosTaille taille = InfosTaille.CreateFromNo(Context.ProgressTraitment, Context.Pool, NoLibTaille);

			// The query returns 1 plus each tax rate, or 1 when a tax is missing, so a rate of 0.2
			// gives 1.2. The value -1 therefore remains only when no row came back for the
			// product.
			decimal taxe1 = -1;
			decimal taxe2 = -1;

			// Takes the ordre 1 and ordre 10 taxes of the product's tax group for the country of
			// the site's store, using each tax's latest non-quarantined rate dated on or before
			// now.
			SQLDirectReader Taxes = new SQLDirectReader(Context.Pool, string.Format("SELECT 1::numeric + COALESCE(tt1.taux, 0::numeric) AS taxe1, 1::numeric + COALESCE(tt2.taux, 0::numeric) AS taxe2 FROM critmod c LEFT JOIN modele mod ON (mod.no_modele = c.no_modele) LEFT JOIN magasin AS monmag ON (monmag.no_magasin = '{1}') LEFT JOIN taxe t1 ON (t1.no_groupe_taxe = mod.no_groupe_taxe AND t1.no_pays = monmag.no_pays AND t1.quarantaine = 0 AND t1.ordre = 1) LEFT JOIN taxe t2 ON (t2.no_groupe_taxe = mod.no_groupe_taxe AND t2.no_pays = monmag.no_pays AND t2.quarantaine = 0 AND t2.ordre = 10) LEFT JOIN tauxtaxe tt1 ON (tt1.no_taxe = t1.no_taxe AND tt1.date in (SELECT MAX(tt.date) FROM tauxtaxe AS tt WHERE tt.date <= now() AND tt.no_taxe = t1.no_taxe AND tt.quarantaine = 0)) LEFT JOIN tauxtaxe tt2 ON (tt2.no_taxe = t2.no_taxe AND tt2.date in (SELECT MAX(tt.date) FROM tauxtaxe AS tt WHERE tt.date <= now() AND tt.no_taxe = t2.no_taxe AND tt.quarantaine = 0)) WHERE c.no_critmod = '{0}'", art.NoCritmod, CurrentCde.SiteInternet.Magasin.NoMagasin));

			Taxes.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
				delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
				{
					while (SqlDataResult.DataReader.Read())
					{
						taxe1 = SqlDataResult.DataReader.GetDecimal(0);
						taxe2 = SqlDataResult.DataReader.GetDecimal(1);
					}
				}
				);

			Taxes.Execute(Context.ProgressTraitment);

			if (taxe1 == -1 || taxe2 == -1)
				throw new SOAPException(LoadPack.Translate("Informations de taxes introuvables pour au moins un des articles ?!")); 

			// Sets the quantity with prices converted from hundredths, so 1999 / 100.0m gives
			// 19.99. It passes the current and normal unit prices, both tax multipliers and the
			// sale status.
			CurrentCde.FixeQte(art, taille, this.Qty, new DetailLigneCommandeClient.DetailCommandeClientArgs(this.PVUTTCx100 / 100.0m, this.PVUTTCNormalx100 / 100.0m, taxe1, taxe2, DateTime.MinValue, StatutVte.Vente));
		}
	}
	
	/// <summary>
	/// Confirms the order and then assigns it to the site's preparer profile, which is read through
	/// the shared connection.
	/// </summary>
	[Obsolete]
	public class SOAPRequestConfirmCde : SOAPRequestWithinCde
	{
		public override string HumanName()
		{
			return LoadPack.Translate("Confirmation d'une commande");
		}

		public override void ProcessWithinCde(CommandeClient CurrentCde, ContexteMetier Context, IDbConnection SqlConnection)
		{
			CurrentCde.Confirme(Context);
			CurrentCde.ForceAffecteCommande(InfosProfil.CreateFromNo(Context.ProgressTraitment, new SqlDirectConnection(Context.Pool, SqlConnection), CurrentCde.SiteInternet.No_Profil_Preparateur));
		}
	}

	/// <summary>
	/// Creates an order or updates an existing one, then runs its detail, bon, CC and reservation
	/// sub-requests and saves the order.
	/// </summary>
	[Obsolete]
	public class SOAPRequestCreateCde : SOAPRequest
	{
		public string IdCde = "";
		public string IdSite = "";
		public string IdClient = "";
		public string EmailClient = "";
		public string IdAdresseLivraison = "";
		public string IdAdresseFacturation = "";
		public string LibelleAdresseLivraison = "";
		public string LibelleAdresseFacturation = "";
		public string IdTransporteur = "";
		public string IP = "";
		public SOAPRequestCdeDetail[] Details = new SOAPRequestCdeDetail[0];
		public SOAPRequestUseBon[] Bons = new SOAPRequestUseBon[0];
		public SOAPRequestUseCC[] CCs = new SOAPRequestUseCC[0];
		public SOAPRequestUseResa UseResa = null;
		public string CodeEnt = "";
		public string TexteBL = "";
		/// <summary>
		/// -1 means leave the shipping cost as it is. Otherwise the value is in hundredths, as is
		/// RemiseClientx100.
		/// </summary>
		public int FraisDePortx100 = -1;
		public int RemiseClientx100 = -1;
		public string SQLDateTime = "";
		/// <summary>
		/// When true, IdCde is an external order number rather than an internal one.
		/// </summary>
		public bool IsIdExternal;

		public override void SetIdSite(string IdSite)
		{
			this.IdSite = IdSite;
		}

		public override string HumanName()
		{
			return LoadPack.Translate("Commande internet");
		}

		/// <summary>
		/// Uses the delivery address number if one is given, and otherwise the member's first
		/// address with the given label. The number found is stored back in the field.
		/// </summary>
		private InfosAdresse AssureAdresseLivraison(ContexteMetier Context)
		{
			InfosAdresse AdresseLivr = null;
			if (IdAdresseLivraison != "")
			{
				_AssureIsANo("IdAdresseLivraison", IdAdresseLivraison);

				AdresseLivr = InfosAdresse.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdAdresseLivraison);
			}
			else
				AdresseLivr = InfosAdresse.CreateFromFirstMembreLibelle(Context.ProgressTraitment, Context.Pool, IdClient, LibelleAdresseLivraison);


			if (AdresseLivr == null)
			{
				throw new Exception(LoadPack.Translate("L'adresse de livraison spécifiée n'a pas pu être trouvée !"));
			}

			this.IdAdresseLivraison = AdresseLivr.NoAdresse;

			return AdresseLivr;
		}

		/// <summary>
		/// Works like the delivery version, but for the billing address.
		/// </summary>
		private InfosAdresse AssureAdresseFacturation(ContexteMetier Context)
		{
			InfosAdresse AdresseFact = null;
			if (IdAdresseFacturation != "")
			{
				_AssureIsANo("IdAdresseFacturation", IdAdresseFacturation);

				AdresseFact = InfosAdresse.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdAdresseFacturation);
			}
			else
				AdresseFact = InfosAdresse.CreateFromFirstMembreLibelle(Context.ProgressTraitment, Context.Pool, IdClient, LibelleAdresseFacturation);

			if (AdresseFact == null)
			{
				throw new SOAPException(LoadPack.Translate("L'adresse de facturation spécifiée n'a pas pu être trouvée !"));
			}

			this.IdAdresseFacturation = AdresseFact.NoAdresse;

			return AdresseFact;
		}

		private InfosClient AssureNoMembre(ContexteMetier Context)
		{
			// Without a client number, the member is found by lowercased email, and only among
			// members with a password. The last row read sets IdClient.
			if (IdClient == "")
			{
				if (EmailClient == "")
					throw new SOAPException(LoadPack.Translate("Ni l'email, ni le numéro de client ne sont renseigné !"));

				SQLDirectReader EmailReader = new SQLDirectReader(Context.Pool, string.Format("SELECT m.no_membre FROM membre AS m WHERE m.mail = '{0}' AND m.motdepasse <> ''", StringSQL.AddSlash(EmailClient.ToLower())));

				EmailReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
					delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
					{
						while (SqlDataResult.DataReader.Read())
						{
							Reader.CancelCheck();
							IdClient = SqlDataResult.DataReader.GetString(0);
						}
					}
					);

				EmailReader.Execute(Context.ProgressTraitment);

				// The client is loaded from the number the email lookup produced, and a missing
				// client raises an error naming the email.
				InfosClient cli = InfosClient.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdClient);

				if (cli == null)
					throw new SOAPException(LoadPack.StringFormat("Le client {0} est introuvable !", EmailClient));
				
				IdClient = cli.NoMembre;

				// IdClient is refreshed from the loaded client, so the address lookups by label
				// use the member number.
				return cli;
			}
			else
			{
				this._AssureIsANo("IdClient", IdClient);

				InfosClient cli = InfosClient.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdClient);
				
				if (cli == null)
					throw new SOAPException(LoadPack.StringFormat("Le client {0} est introuvable !", IdClient));

				return cli;
			}
		}

		public override string Process(ContexteMetier Context, StringBuilder ReturnMsg)
		{
			bool NewCde = true;
			CommandeClient SOAPCde = null;

			// An existing order is looked up by internal or external number. A pushed internal
			// number that is not found leads to a new order carrying that number.
			if (IdCde != "")
			{
				_AssureIsANo("IdCde", IdCde);

				if (this.IsIdExternal == false)
				{
					SOAPCde = CommandeClient.CreateFromNoCdeClient(Context.ProgressTraitment, Context.Pool, Context.UserParams, IdCde);
					if (SOAPCde == null && this.IsFromPush == false)
						throw new SOAPException(LoadPack.StringFormat("La commande client {0} est introuvable dans la base !", IdCde));
				}
				else
					SOAPCde = CommandeClient.CreateFromExternalNoCdeClient(Context.ProgressTraitment, Context.Pool, Context.UserParams, IdCde);

				if (SOAPCde != null)
				{
					// An order that can no longer be modified is rejected before anything changes.
					if (SOAPCde.IsModifiable == false)
						throw new SOAPException(LoadPack.StringFormat("La commande client {0} n'est plus modifiable !", IdCde));

					NewCde = false;
				}
			}

			// The client is resolved for new and existing orders alike, because the address
			// lookups by label need IdClient.
			InfosClient Monclient = AssureNoMembre(Context);

			if (NewCde == true)
			{
				_AssureIsANo("IdSite", IdSite);

				ConfigSiteInternet MonSite = ConfigSiteInternet.CreateFromNo(Context.ProgressTraitment, Context.Pool, IdSite);

				if (MonSite == null)
					throw new SOAPException(LoadPack.StringFormat("Le site {0} n'existe pas !", IdSite));

				SOAPCde = new CommandeClient(MonSite, MonSite.No_Profil_Preparateur, Context.UserParams);

				// Only pushes keep the given internal number. Otherwise the order receives its own
				// number when saved.
				if (IdCde != "" && this.IsFromPush == true)
					SOAPCde.ForceNoCdeCli(IdCde);

				// The external number must fit in an Int32.
				if (this.IsIdExternal == true)
					SOAPCde.SetExternalNo(Convert.ToInt32(IdCde));

				if (CodeEnt != null && CodeEnt != "")
					SOAPCde.SetCodeEnt(CodeEnt);

				DateTime CdeDate = StringSQL.FromSQLDateTime(this.SQLDateTime);

				// Orders dated before 2008 are rejected, so "2007-12-31" fails and "2008-01-01"
				// passes.
				if (CdeDate.Year < 2008)
					throw new SOAPException(LoadPack.StringFormat("La date de la commande doit être correctement renseignée (> 2008, au format YYYY-MM-DD) : vous avez renseigné {0} !", this.SQLDateTime));

				SOAPCde.DateCde = CdeDate;
										
				SOAPCde.SetClient(Monclient);
			}

			if (this.IP != "")
				SOAPCde.InternauteIP = IP;

			InfosAdresse AdresseLivr = this.AssureAdresseLivraison(Context);
			InfosAdresse AdresseFact = this.AssureAdresseFacturation(Context);

			SOAPCde.SetAdresseLivraison(AdresseLivr);
			SOAPCde.SetAdresseFacturation(AdresseFact);

			if (this.TexteBL != "")
				SOAPCde.Texte = TexteBL;

			// A value of 750 gives 7.50, and it is assigned only when it differs from the current
			// total. The discount below works the same way.
			if (this.FraisDePortx100 >= 0)
			{
				decimal TmpFraisDePorts = this.FraisDePortx100 / 100.0m;

				if (TmpFraisDePorts != SOAPCde.TotalFraisDePortTTC)
					SOAPCde.TotalFraisDePortTTC = TmpFraisDePorts;
			}

			if (this.RemiseClientx100 >= 0)
			{
				decimal TmpRemiseClient = this.RemiseClientx100 / 100.0m;

				if (TmpRemiseClient != SOAPCde.TotalRemise)
					SOAPCde.TotalRemise = TmpRemiseClient;
			}

			// The carrier is changed only when a number is given, and that number must match a
			// known carrier.
			if (this.IdTransporteur != null && this.IdTransporteur != "")
			{
				InfosTransporteur trp = InfosTransporteur.CreateFromNo(Context.ProgressTraitment, Context.Pool, this.IdTransporteur);

				if (trp == null)
					throw new SOAPException(LoadPack.StringFormat("Le transporteur {0} est inconnu !", this.IdTransporteur));

				SOAPCde.Transporteur = trp;
			}

			// One pooled connection is shared by every sub-request and released in the finally
			// block, even when one of them throws. Details run first, then bons, then CCs, then
			// the reservation.
			IDbConnection sqlconn = Context.Pool.GetConnection(Context.ProgressTraitment);
			try
			{
				foreach (SOAPRequestCdeDetail item in Details)
					item.ProcessWithinCde(SOAPCde, Context, sqlconn);

				foreach (SOAPRequestUseBon item in Bons)
					item.ProcessWithinCde(SOAPCde, Context, sqlconn);

				foreach (SOAPRequestUseCC item in CCs)
					item.ProcessWithinCde(SOAPCde, Context, sqlconn);

				if (this.UseResa != null)
					this.UseResa.ProcessWithinCde(SOAPCde, Context, sqlconn);
						
			}
			finally
			{
				Context.Pool.Delock(sqlconn);
			}

			// Saving returns the replicator result. The order number goes into ReturnMsg, and the
			// internal number recorded for si_entcdecli is returned, or null when there is no
			// result.
			NoReturns RetInstruction = SOAPCde.Sauvegarde(Context);

			ReturnMsg.Append("<NewCdeCli>");
			ReturnMsg.Append(SOAPCde.NoCde);
			ReturnMsg.Append("</NewCdeCli>");

			return this.ExtractNoFromReturn(RetInstruction, "si_entcdecli");
		}
	}
}
