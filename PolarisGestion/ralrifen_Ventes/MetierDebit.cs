using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using LoadResources;
using ralrifen_Clients;
using ralrifen_GestionStock.QueVeuxTu;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Une vente (débit) d'une journée de vente : la vente (ligvte : libellé, marqueur, client et carte de fidélité),
	/// ses lignes vendues (detvte) et ses règlements (modreg). Les ajouts sont gardés jusqu'à Sauvegarde, qui les
	/// enregistre ensemble, sort du stock les articles vendus et compte comme rendus les bons utilisés. Les impressions
	/// de son ticket sont comptées (ligvte.nb_impression, NF525).
	/// </summary>
	public class MetierDebit : MetierObjetSynchro
	{
		private TClassTable _LigVte;
		private MetierJourneeVente _Journee;
		private MetierCarteClient _CarteClient;
		/// <summary>
		/// Loaded and added lines share this list. Sauvegarde writes them in list order, and only
		/// the new ones move stock.
		/// </summary>
		private readonly List<DetVte> _Details = new List<DetVte>();
		/// <summary>
		/// This holds loaded and added règlements. AddBonModReg reads it so a bon is not used twice
		/// in one vente.
		/// </summary>
		private readonly List<ModReg> _ModRegs = new List<ModReg>();

		/// <summary>
		/// Une ligne vendue : un article (trouvé par son code) ou une ligne divers d'une sous-famille.
		/// </summary>
		public class DetVte
		{
			internal readonly TClassTable Table;

			internal DetVte(TClassTable table)
			{
				Table = table;
			}

			/// <summary>Facteur de la taxe incluse dans le prix (1.2 pour 20 %) ; 1 par défaut.</summary>
			public decimal Taxe1
			{
				get { return Nombre(Table, "taxe1"); }
				set { Table["taxe1"] = value; }
			}

			/// <summary>Total TTC de la ligne ; quantité × prix unitaire arrondi au centime par défaut.</summary>
			public decimal PVT
			{
				get { return Nombre(Table, "pvt"); }
				set { Table["pvt"] = value; }
			}
		}

		/// <summary>
		/// Un règlement de la vente : un mode de règlement (reglement) ou un bon.
		/// </summary>
		public class ModReg
		{
			internal readonly TClassTable Table;
			/// <summary>La vente que règle ce règlement.</summary>
			public readonly MetierDebit MetierDebit;

			internal ModReg(MetierDebit debit, TClassTable table)
			{
				MetierDebit = debit;
				Table = table;
			}

			/// <summary>Le numéro du règlement ; null tant qu'il n'est pas enregistré.</summary>
			public long? No_ModReg
			{
				get { return Numero(Table, "no_modreg"); }
			}

			/// <summary>La date d'encaissement d'un chèque différé (modreg.date_dif) ; DateTime.MinValue sans date.</summary>
			public DateTime Date_Dif
			{
				get { return Table["date_dif"] == null ? DateTime.MinValue : Convert.ToDateTime(Table["date_dif"]); }
				// Only the day is stored, so reading back 14:30 gives midnight of the same day.
				set { Table["date_dif"] = value.Date; }
			}

			/// <summary>Montant réglé, dans la monnaie du magasin.</summary>
			public decimal Rg
			{
				get { return Nombre(Table, "rg"); }
				set { Table["rg"] = value; }
			}

			/// <summary>Numéro de la transaction chez l'organisme de paiement.</summary>
			public string TransacId
			{
				get { return (string)Table["transacid"]; }
				set { Table["transacid"] = value; }
			}

			/// <summary>
			/// Le règlement est fait en devise : montantDevise dans la devise, montant dans la monnaie du magasin (Rg) ;
			/// le taux est le nombre d'unités de devise par unité de la monnaie du magasin.
			/// </summary>
			public void SetDevise(decimal montantDevise, decimal montant)
			{
				Rg = montant;
				Table["rg_devise"] = montantDevise;
				// The rate is devise units per store unit: 110 in devise for 100 gives 1.1. A zero
				// montant stores 0 instead of dividing by zero.
				Table["taux_devise"] = montant != 0 ? montantDevise / montant : 0m;
			}
		}

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_LigVte = NouvelleLigne(Parent, "ligvte");
			return new TClassTable[] { _LigVte };
		}

		/// <summary>
		/// Used by Charge, which sets the journée afterwards; until then _Journee is null.
		/// </summary>
		private MetierDebit()
		{
		}

		internal MetierDebit(MetierJourneeVente journee, long noVendeur, bool modeEcole)
		{
			_Journee = journee;
			_LigVte["no_vendeur"] = noVendeur;
			// Every vente created from one journée takes the journée's HeureVente as its time.
			_LigVte["heure_vte"] = journee.HeureVente;
			_LigVte["mode_ecole"] = modeEcole ? 1 : 0;
			// Not internet unless SetVenteInternet says otherwise.
			_LigVte["internet"] = 0;
		}

		/// <summary>
		/// Les ventes qui portent ce marqueur (SetLigVteTag), avec leurs lignes et leurs règlements ; avecQuarantaine :
		/// aussi les ventes annulées (en quarantaine).
		/// </summary>
		public static List<MetierDebit> LoadTag(ContexteMetier ctx, string tag, bool avecQuarantaine = false)
		{
			List<MetierDebit> debits = new List<MetierDebit>();
			// An empty tag returns nothing without querying, so untagged ventes are never gathered
			// as one group.
			if (string.IsNullOrEmpty(tag))
				return debits;
			// Ordered by number, that is creation order. Quarantined ventes are excluded unless
			// avecQuarantaine.
			foreach (long no in ctx.SqlQueryListInt64(string.Format("SELECT no_ligvte FROM ligvte WHERE tag = '{0}'{1} ORDER BY no_ligvte",
				FormatString.SqlEscape(tag), avecQuarantaine ? "" : " AND quarantaine = 0")))
				debits.Add(Charge(ctx, no, true, true));
			return debits;
		}

		/// <summary>
		/// La vente de ce numéro avec sa journée, sa carte et son client ; avecDetails : avec ses lignes vendues,
		/// avecReglements : avec ses règlements.
		/// </summary>
		public static MetierDebit LoadLigVte(ContexteMetier ctx, long noLigVte, bool avecDetails, bool avecReglements)
		{
			MetierDebit debit = Charge(ctx, noLigVte, avecDetails, avecReglements);
			if (debit.IsCreation())
				throw new LException("La vente {0} est introuvable", noLigVte);
			return debit;
		}

		private static MetierDebit Charge(ContexteMetier ctx, long noLigVte, bool avecDetails, bool avecReglements)
		{
			MetierDebit debit = new MetierDebit();
			debit.Load(ctx, new ChampWhere("ligvte", "no_ligvte = " + noLigVte));
			long? noEntVte = Numero(debit._LigVte, "no_entvte");
			// Without no_entvte, or when Charge finds no such journée, _Journee stays null.
			// AddCarte, AddDetail, AddBonModReg and Sauvegarde then throw NullReferenceException.
			if (noEntVte != null)
				debit._Journee = MetierJourneeVente.Charge(ctx, noEntVte.Value);
			debit.ChargeCarteClient(ctx);
			if (avecDetails)
				foreach (long no in ctx.SqlQueryListInt64("SELECT no_detvte FROM detvte WHERE quarantaine = 0 AND no_ligvte = " + noLigVte + " ORDER BY no_detvte"))
					debit._Details.Add(new DetVte(LigneExistante(ctx, debit._LigVte, "detvte", "no_detvte = " + no)));
			if (avecReglements)
				foreach (long no in ctx.SqlQueryListInt64("SELECT no_modreg FROM modreg WHERE quarantaine = 0 AND no_ligvte = " + noLigVte + " ORDER BY no_modreg"))
					debit._ModRegs.Add(new ModReg(debit, LigneExistante(ctx, debit._LigVte, "modreg", "no_modreg = " + no)));
			return debit;
		}

		/// <summary>
		/// Charge la carte et le client de la vente ; sans l'une ni l'autre, la vente n'a pas de MetierCarteClient.
		/// </summary>
		private void ChargeCarteClient(ContexteMetier ctx)
		{
			long? noCarte = Numero(_LigVte, "no_carte");
			long? noMembre = Numero(_LigVte, "no_membre");
			// With only one of the two numbers, MetierCarteClient.Charge still gets both; the
			// missing one is null.
			_CarteClient = noCarte == null && noMembre == null ? null : MetierCarteClient.Charge(ctx, noCarte, noMembre);
		}

		/// <summary>La journée de vente de la vente.</summary>
		public MetierJourneeVente MetierJourneeVente
		{
			get { return _Journee; }
		}

		/// <summary>La carte de fidélité et le client de la vente ; null quand elle n'a ni l'une ni l'autre.</summary>
		public MetierCarteClient MetierCarteClient
		{
			get { return _CarteClient; }
		}

		/// <summary>Le numéro de la vente ; null tant qu'elle n'est pas enregistrée.</summary>
		public long? GetLigVteNoLigVte()
		{
			return Numero(_LigVte, "no_ligvte");
		}

		public void SetLigVteLibelle(string libelle)
		{
			_LigVte["libelle"] = libelle;
		}

		/// <summary>Marqueur de la vente : ce qu'elle importe (« prestashop:site/commande »), retrouvé par LoadTag.</summary>
		public void SetLigVteTag(string tag)
		{
			_LigVte["tag"] = tag;
		}

		/// <summary>Vente faite sur un site internet.</summary>
		public void SetVenteInternet(bool internet)
		{
			_LigVte["internet"] = internet ? 1 : 0;
		}

		/// <summary>
		/// Rattache à la vente la carte de fidélité (non en quarantaine, valide le jour de la vente, la plus récente) qui
		/// remplit les critères donnés : son code, son client (no_membre, ou le client de l'adresse e-mail mail), son
		/// numéro, son type. Sans carte trouvée, le client donné par no_membre est rattaché seul (IsCarte reste faux).
		/// </summary>
		public void AddCarte(ContexteMetier ctx, string code = null, long? no_membre = null, long? no_carte = null, long? no_typecarte = null, string mail = null)
		{
			// The card type alone is not accepted as a criterion, because it would pick any card
			// of that type.
			if (string.IsNullOrWhiteSpace(code) && no_membre == null && no_carte == null && string.IsNullOrWhiteSpace(mail))
				throw new ArgumentException("La carte d'une vente se cherche par son code, son client, son numéro ou l'adresse e-mail de son client");

			List<string> conditions = new List<string>();
			conditions.Add("c.quarantaine = 0");
			// Cards that expired before the day of the vente are excluded. HeureVente is a date
			// and time, so its formatted date is what is compared.
			conditions.Add(string.Format("(c.date_validite IS NULL OR c.date_validite >= '{0}')", StringSQL.FormatSQLDate(_Journee.HeureVente)));
			if (!string.IsNullOrWhiteSpace(code))
				conditions.Add(string.Format("c.no_carte IN (SELECT cc.no_carte FROM codecarte AS cc JOIN code AS co ON (co.no_code = cc.no_code) WHERE cc.quarantaine = 0 AND co.code = '{0}')", FormatString.SqlEscape(code.Trim())));
			if (no_membre != null)
				conditions.Add("c.no_membre = " + no_membre.Value);
			if (no_carte != null)
				conditions.Add("c.no_carte = " + no_carte.Value);
			if (no_typecarte != null)
				conditions.Add("c.no_typecarte = " + no_typecarte.Value);
			if (!string.IsNullOrWhiteSpace(mail))
				conditions.Add(string.Format("c.no_membre IN (SELECT no_membre FROM membre WHERE quarantaine = 0 AND LOWER(TRIM(mail)) = '{0}')", FormatString.SqlEscape(mail.Trim().ToLower())));

			long? carteTrouvee = null;
			long? membreCarte = null;
			// All given criteria must hold on the same card. Of the matches, the highest no_carte
			// (the newest) is kept.
			ctx.SQLReader("SELECT c.no_carte, c.no_membre FROM carte AS c WHERE " + string.Join(" AND ", conditions) + " ORDER BY c.no_carte DESC LIMIT 1", r =>
			{
				carteTrouvee = r.DataReader.GetInt64(0);
				membreCarte = r.DataReader.IsDBNull(1) ? (long?)null : r.DataReader.GetInt64(1);
			});

			if (carteTrouvee != null)
			{
				_LigVte["no_carte"] = carteTrouvee.Value;
				// A card with no client keeps whatever no_membre the vente already had.
				if (membreCarte != null)
					_LigVte["no_membre"] = membreCarte.Value;
			}
			else if (no_membre != null)
				_LigVte["no_membre"] = no_membre.Value;
			// Reloaded so MetierCarteClient matches the numbers just written.
			ChargeCarteClient(ctx);
		}

		/// <summary>Une carte de fidélité est rattachée à la vente.</summary>
		public bool IsCarte()
		{
			return _LigVte["no_carte"] != null;
		}

		/// <summary>Un client est rattaché à la vente (avec ou sans carte).</summary>
		public bool IsMembre()
		{
			return _LigVte["no_membre"] != null;
		}

		/// <summary>
		/// Le ticket de la vente est envoyé par e-mail : le client l'a demandé (ligvte.post_email) et il a une adresse.
		/// </summary>
		public bool IsPostEMail
		{
			get { return Convert.ToInt32(_LigVte["post_email"] ?? 0) != 0 && _CarteClient != null && _CarteClient.GetMembreMail1() != ""; }
		}

		/// <summary>Vente de formation (mode école) ; null pour une vente dont le mode n'est pas connu.</summary>
		public bool? GetModeEcole()
		{
			return _LigVte["mode_ecole"] == null ? (bool?)null : Convert.ToInt32(_LigVte["mode_ecole"]) != 0;
		}

		/// <summary>
		/// Le message de fidélité du ticket, une ligne par information (séparées par \n) : le code de la carte, ses points
		/// restants le jour de la vente, sa remise ; les nombres au format donné. "" sans carte.
		/// </summary>
		public string GetTextTicketFidelite(NumberFormatInfo format)
		{
			// IsCarte only checks the column, so a missing MetierCarteClient is guarded
			// separately.
			if (!IsCarte() || _CarteClient == null)
				return "";
			List<string> lignes = new List<string>();
			// Only the first code of the card is printed.
			if (_CarteClient.GetCodes().Count > 0)
				lignes.Add(LoadPack.StringFormat("Carte de fidélité {0}", _CarteClient.GetCodes()[0].Code));
			// Points are counted at the date of the journée, not at the time of printing.
			lignes.Add(LoadPack.StringFormat("Points restants : {0}", _CarteClient.GetMetaCartePointFlottantRestant(_Journee.GetEntVteDateVte())));
			decimal remise = _CarteClient.GetCarteClientPRem();
			if (remise != 0)
				lignes.Add(string.Format(format, LoadPack.Translate("Remise fidélité : {0:n} %"), remise));
			return string.Join("\n", lignes);
		}

		/// <summary>
		/// Compte une impression du ticket de la vente de ce numéro (ligvte.nb_impression, NF525) : la première est
		/// l'original, les suivantes des duplicatas.
		/// </summary>
		public static void CompteTicket(ContexteMetier ctx, long noLigVte)
		{
			using (IDbCommand command = ctx.SqlConnection.CreateCommand())
			{
				// Incremented in the base so concurrent prints all count. After the first print
				// the count is 1, which marks the original.
				command.CommandText = "UPDATE ligvte SET nb_impression = nb_impression + 1 WHERE no_ligvte = " + noLigVte;
				command.ExecuteNonQuery();
			}
			ctx.CacheStore.TableChanged("ligvte");
		}

		/// <summary>
		/// Met la vente chargée à jour de l'impression que CompteTicket(ctx, no) vient de compter dans la base (sans
		/// la compter une seconde fois : sa sauvegarde ne réécrit pas le compteur).
		/// </summary>
		public void CompteTicket()
		{
			// Call this only after the static CompteTicket for the same vente; called alone, the
			// loaded count runs ahead of the base.
			_LigVte.SetValeurEnBase("nb_impression", Convert.ToInt32(_LigVte["nb_impression"] ?? 0) + 1);
		}

		/// <summary>
		/// Vend qte unités de l'article de ce code (code Polaris ou EAN13) dans le magasin de la journée, au prix unitaire
		/// TTC puttc ; l'action dit ce que la vente fait à son stock. Un code inconnu, ou sans article dans le magasin, est
		/// vendu tel quel (sans article ni mouvement de stock) avec un avertissement au journal.
		/// </summary>
		public DetVte AddDetail(ContexteMetier ctx, string code, TAction action, int qte, decimal puttc)
		{
			// A null code is sold under "".
			string codeVendu = code == null ? "" : code.Trim();
			DetVte detail = NouveauDetail(qte, puttc);
			detail.Table["code"] = codeVendu;
			detail.Table["taction"] = action;

			bool trouve = false;
			// One row is kept. Rows are ordered by code type first, then rows with an article in
			// the journée's store before those without, then the oldest critcode.
			ctx.SQLReader(string.Format(@"SELECT a.no_article, cc.no_critmod, cc.no_libtaille
				FROM code AS c
				JOIN critcode AS cc ON (cc.no_code = c.no_code AND cc.quarantaine = 0)
				LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = {1} AND a.quarantaine = 0)
				WHERE c.code = '{0}' AND c.quarantaine = 0 AND cc.no_critmod IS NOT NULL AND cc.no_libtaille IS NOT NULL
				ORDER BY c.type, (a.no_article IS NULL), cc.no_critcode
				LIMIT 1", FormatString.SqlEscape(codeVendu), _Journee.NoMagasin ?? 0), r =>
			{
				trouve = true;
				// The LEFT JOIN leaves no_article null when the model and size have no article in
				// this store; such a line moves no stock.
				if (!r.DataReader.IsDBNull(0))
					detail.Table["no_article"] = r.DataReader.GetInt64(0);
				detail.Table["no_critmod"] = r.DataReader.GetInt64(1);
				detail.Table["no_libtaille"] = r.DataReader.GetInt64(2);
			});
			// In both warning cases the line is still kept and saved with the vente.
			if (!trouve)
				ctx.Logs.Warning(string.Format(LoadPack.Translate("Code « {0} » inconnu : vendu sans article, le stock n'est pas mouvementé"), codeVendu));
			else if (detail.Table["no_article"] == null)
				ctx.Logs.Warning(string.Format(LoadPack.Translate("Code « {0} » sans article dans le magasin {1} : le stock n'est pas mouvementé"), codeVendu, _Journee.NoMagasin));
			return detail;
		}

		/// <summary>
		/// Ligne divers de la sous-famille (frais de port, emballage, écart…) : qte unités au prix unitaire TTC puttc,
		/// sans article ni mouvement de stock.
		/// </summary>
		public DetVte AddDetail(ContexteMetier ctx, long noSousFamille, int qte, decimal puttc)
		{
			// The sous-famille is checked now, so an unknown one fails when the line is added
			// rather than during Sauvegarde.
			if (ctx.SqlQueryScalar("SELECT COUNT(*) FROM sous_famille WHERE no_sous_famille = " + noSousFamille, 0L) == 0)
				throw new LException("La sous-famille {0} des lignes divers est introuvable", noSousFamille);
			DetVte detail = NouveauDetail(qte, puttc);
			detail.Table["no_sous_famille"] = noSousFamille;
			return detail;
		}

		private DetVte NouveauDetail(int qte, decimal puttc)
		{
			DetVte detail = new DetVte(NouvelleLigne(_LigVte, "detvte"));
			detail.Table["qte"] = qte;
			detail.Table["pvuttc"] = puttc;
			// Math.Round rounds half to even: 3 × 3.335 = 10.005 gives 10.00. pvt is stored now
			// and does not follow later changes to qte.
			detail.Table["pvt"] = Math.Round(qte * puttc, 2);
			// 1 means no tax included until the caller sets Taxe1.
			detail.Table["taxe1"] = 1m;
			// The line is only in memory until Sauvegarde writes it.
			_Details.Add(detail);
			return detail;
		}

		/// <summary>
		/// Règlement de montant rg par le mode de règlement noReglement.
		/// </summary>
		public ModReg AddModReg(long noReglement, decimal rg)
		{
			return AddModReg(noReglement, rg, 0, 0);
		}

		/// <summary>
		/// Règlement de montant rg par le mode de règlement noReglement ; rgDevise et tauxDevise : le même montant en
		/// devise et son taux (0 sans devise ; un taux nul est calculé du montant en devise).
		/// </summary>
		public ModReg AddModReg(long noReglement, decimal rg, decimal rgDevise, decimal tauxDevise)
		{
			ModReg modReg = new ModReg(this, NouvelleLigne(_LigVte, "modreg"));
			modReg.Table["no_reglement"] = noReglement;
			modReg.Table["rg"] = rg;
			modReg.Table["rg_devise"] = rgDevise;
			// The rate is derived only when none is given and both amounts are nonzero: rg 100 and
			// rgDevise 110 give 1.1, the same rate as SetDevise.
			modReg.Table["taux_devise"] = tauxDevise == 0 && rgDevise != 0 && rg != 0 ? rgDevise / rg : tauxDevise;
			_ModRegs.Add(modReg);
			return modReg;
		}

		/// <summary>
		/// Règlement par le bon de ce code (non en quarantaine, pas encore rendu, valide le jour de la vente, pas déjà
		/// utilisé dans la vente) pour son montant ; null si le bon n'est pas utilisable.
		/// </summary>
		public ModReg AddBonModReg(ContexteMetier ctx, string code)
		{
			if (string.IsNullOrWhiteSpace(code))
				return null;
			long? noBon = null;
			decimal montant = 0;
			ctx.SQLReader(string.Format(@"SELECT b.no_bon, b.montant FROM bon AS b JOIN code AS c ON (c.no_code = b.no_code)
				WHERE c.code = '{0}' AND b.quarantaine = 0 AND COALESCE(b.n_retour, 0) < 1 AND b.date_retour IS NULL
					AND (b.date_validite IS NULL OR b.date_validite >= '{1}')
				ORDER BY b.no_bon DESC", FormatString.SqlEscape(code.Trim()), StringSQL.FormatSQLDate(_Journee.HeureVente)), r =>
			{
				long no = r.DataReader.GetInt64(0);
				// The reader goes through every row and keeps the first one not already paying
				// this vente, counting unsaved règlements too. This stops the same bon from paying
				// twice.
				if (noBon == null && !_ModRegs.Any(m => Numero(m.Table, "no_bon") == no))
				{
					noBon = no;
					montant = r.DataReader.GetDecimal(1);
				}
			});
			if (noBon == null)
				return null;
			ModReg modReg = new ModReg(this, NouvelleLigne(_LigVte, "modreg"));
			modReg.Table["no_bon"] = noBon.Value;
			// The whole amount of the bon is taken, whatever the vente's total.
			modReg.Table["rg"] = montant;
			_ModRegs.Add(modReg);
			return modReg;
		}

		/// <summary>
		/// Enregistre la vente en une transaction (la journée d'abord, si elle ne l'est pas encore) : la vente, ses lignes,
		/// ses règlements ; une nouvelle ligne d'article dont l'action est une sortie diminue le stock de l'article, un
		/// nouveau règlement par bon compte le bon comme rendu (n_retour, date_retour au jour de la vente).
		/// </summary>
		public override void Sauvegarde(ContexteMetier ctx, bool controle)
		{
			// Checked before anything is written.
			Controle(ctx, controle);
			// The journée is saved outside the vente's transaction, so it stays even if the vente
			// then fails.
			if (_Journee.IsCreation())
				_Journee.Sauvegarde(ctx, controle);

			IDbConnection connection = ctx.SqlConnection;
			// When TransactionClient is false there is no transaction, and rows written before a
			// failure stay written.
			IDbTransaction transaction = TransactionClient ? connection.BeginTransaction() : null;
			try
			{
				// NoEntVte is set, since the journée was saved just above.
				Lie(_LigVte, "no_entvte", _Journee.NoEntVte.Value);
				// The vente is saved first so its lines and règlements can take its no_ligvte.
				_LigVte.Sauvegarde(connection, transaction);
				foreach (DetVte detail in _Details)
				{
					// Read before the save, so stock moves only for lines added since loading;
					// saving a loaded vente again does not withdraw twice.
					bool nouveau = detail.Table.Creation;
					Lie(detail.Table, "no_ligvte", _LigVte["no_ligvte"]);
					detail.Table.Sauvegarde(connection, transaction);
					long? noArticle = Numero(detail.Table, "no_article");
					// Only sorties with an article move stock. Other actions, unknown codes and
					// lines without an article in the store leave it as it is.
					if (nouveau && noArticle != null && detail.Table["taction"] != null && Convert.ToInt32(detail.Table["taction"]) == (int)TAction.TA_UniteSortie)
						SortieStock(connection, transaction, noArticle.Value, Convert.ToInt32(detail.Table["qte"]));
				}
				foreach (ModReg modReg in _ModRegs)
				{
					bool nouveau = modReg.Table.Creation;
					Lie(modReg.Table, "no_ligvte", _LigVte["no_ligvte"]);
					modReg.Table.Sauvegarde(connection, transaction);
					long? noBon = Numero(modReg.Table, "no_bon");
					if (nouveau && noBon != null)
					{
						TClassTable bon = LigneExistante(ctx, null, "bon", "no_bon = " + noBon.Value);
						if (bon.Creation)
							throw new LException("Le bon {0} est introuvable !", noBon.Value);
						// n_retour is increased and date_retour set to the day of the vente, not
						// today. AddBonModReg then rejects this bon.
						bon["n_retour"] = (bon["n_retour"] == null ? 0 : Convert.ToInt32(bon["n_retour"])) + 1;
						bon["date_retour"] = _Journee.GetEntVteDateVte();
						bon.Sauvegarde(connection, transaction);
					}
				}
				if (transaction != null)
					transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
					transaction.Rollback();
				// The rethrow keeps the original exception and stack.
				throw;
			}
			// Caches are marked stale only after success; after a failure nothing is marked.
			foreach (string table in new[] { "ligvte", "detvte", "modreg", "article", "bon" })
				ctx.CacheStore.TableChanged(table);
		}

		private static void SortieStock(IDbConnection connection, IDbTransaction transaction, long noArticle, int qte)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.Transaction = transaction;
				// A null stock counts as 0, and stock can go negative: null stock minus 2 gives
				// -2.
				command.CommandText = string.Format("UPDATE article SET stock = COALESCE(stock, 0) - {0} WHERE no_article = {1}", qte, noArticle);
				command.ExecuteNonQuery();
			}
		}
	}
}
