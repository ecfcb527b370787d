using System;
using System.Collections.Generic;
using ralrifen_Ventes;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace ralrifen_Clients
{
	/// <summary>
	/// Carte de fidélité d'un client (carte) : son type (typecarte), sa date d'émission, sa remise (p_rem), ses points ;
	/// chargée avec une vente (Charge), aussi son client (membre) et ses codes (codecarte, code).
	/// </summary>
	public class MetierCarteClient : MetierObjetSynchro
	{
		/// <summary>
		/// Un code de la carte (code barre imprimé sur la carte).
		/// </summary>
		public class CodeCarte
		{
			public readonly string Code;

			internal CodeCarte(string code)
			{
				Code = code;
			}
		}

		private TClassTable _Carte;
		private readonly MetierClient _Client;
		private TClassTable _Membre;
		private readonly List<CodeCarte> _Codes = new List<CodeCarte>();

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Carte = NouvelleLigne(Parent, "carte");
			return new TClassTable[] { _Carte };
		}

		/// <summary>
		/// Nouvelle carte du client, qui reçoit son numéro de client à l'enregistrement (le client peut être enregistré
		/// juste avant) ; sans client (null), le client de la carte est donné par SetCarteClientNoMembre.
		/// </summary>
		public MetierCarteClient(MetierClient client)
		{
			_Client = client;
		}

		/// <summary>
		/// La carte d'une vente : la carte de ce numéro (s'il y en a un) avec ses codes, et son client, ou le client donné
		/// quand la vente n'a pas de carte.
		/// </summary>
		internal static MetierCarteClient Charge(ContexteMetier ctx, long? noCarte, long? noMembre)
		{
			// The card is built without a client, so Sauvegarde never takes a client number from
			// it.
			MetierCarteClient carte = new MetierCarteClient(null);
			if (noCarte != null)
			{
				// Codes are listed in creation order (no_codecarte), and quarantined links are
				// skipped.
				carte.Load(ctx, new ChampWhere("carte", "no_carte = " + noCarte.Value));
				foreach (string code in ctx.SqlQueryListString("SELECT co.code FROM codecarte AS cc JOIN code AS co ON (co.no_code = cc.no_code) WHERE cc.quarantaine = 0 AND cc.no_carte = "
					+ noCarte.Value + " ORDER BY cc.no_codecarte"))
					carte._Codes.Add(new CodeCarte(code));
			}
			// The card's own no_membre wins. The given noMembre is used only when the card has
			// none or no card was loaded.
			long? membre = Numero(carte._Carte, "no_membre") ?? noMembre;
			if (membre != null)
				carte._Membre = LigneExistante(ctx, carte._Carte, "membre", "no_membre = " + membre.Value);
			return carte;
		}

		/// <summary>
		/// Les points acquis par la carte et pas encore transformés en bon (carte.point_flottant), s'ils sont valables à
		/// la date : 0 quand la carte n'y est plus valide.
		/// </summary>
		public int GetMetaCartePointFlottantRestant(DateTime date)
		{
			// A card with no date_validite never expires. Only the date part of the argument is
			// compared, so the card still counts on its last valid day.
			if (_Carte["date_validite"] != null && Convert.ToDateTime(_Carte["date_validite"]) < date.Date)
				return 0;
			// A missing point count reads as 0.
			return Convert.ToInt32(_Carte["point_flottant"] ?? 0);
		}

		/// <summary>La remise de la carte, en pour cent ; 0 sans remise.</summary>
		internal decimal GetCarteClientPRem()
		{
			return Nombre(_Carte, "p_rem");
		}

		/// <summary>Les codes de la carte, le premier créé d'abord.</summary>
		public List<CodeCarte> GetCodes()
		{
			return _Codes;
		}

		/// <summary>Le client de la carte est connu (sa ligne membre existe).</summary>
		public bool IsMembre()
		{
			// A membre row that is still being created counts as no client, so Membre returns "".
			return _Membre != null && !_Membre.Creation;
		}

		/// <summary>L'adresse e-mail du client (membre.mail) ; "" sans client ou sans adresse.</summary>
		public string GetMembreMail1()
		{
			return Membre("mail");
		}

		public string GetMembreIdent()
		{
			return Membre("ident");
		}

		public string GetMembreNom()
		{
			return Membre("nom");
		}

		public string GetMembrePrenom()
		{
			return Membre("prenom");
		}

		/// <summary>
		/// Le texte de la colonne du client ; "" sans client ou quand il n'est pas renseigné.
		/// </summary>
		private string Membre(string colonne)
		{
			return IsMembre() ? (string)_Membre[colonne] ?? "" : "";
		}

		public void SetCarteClientDateEmit(DateTime date)
		{
			// Only the date is kept; the time of day is dropped.
			_Carte["date_emit"] = date.Date;
		}

		/// <summary>
		/// Le type de la carte ; la carte prend la remise par défaut du type (typecarte.paramobject, carte de remise).
		/// </summary>
		public void SetCarteClientNoTypeCarte(ContexteMetier ctx, long noTypeCarte)
		{
			bool trouve = false;
			string options = null;
			// The type is checked before no_typecarte is set, so an unknown type leaves the card
			// unchanged.
			ctx.SQLReader("SELECT paramobject FROM typecarte WHERE no_typecarte = " + noTypeCarte, r =>
			{
				trouve = true;
				options = r.DataReader.GetString(0);
			});
			if (!trouve)
				throw new LException("Le type de carte de fidélité {0} est introuvable", noTypeCarte);
			_Carte["no_typecarte"] = noTypeCarte;

			// Only a TRemise option sets a default discount. Other or missing options leave p_rem
			// as it was.
			SerialiseurOption option = SerialiseurOption.LoadFromXML(options);
			TRemise remise = option == null ? null : option.OptionCarte as TRemise;
			if (remise != null)
				_Carte["p_rem"] = remise.PourcentageDefaut;
		}

		public void SetCarteClientNoMembre(long? noMembre)
		{
			_Carte["no_membre"] = noMembre;
		}

		/// <summary>
		/// Enregistre la carte ; celle d'un client (constructeur) prend d'abord son numéro de client.
		/// </summary>
		public override void Sauvegarde(ContexteMetier ctx, bool controle)
		{
			// A no_membre set explicitly wins over the client's number. The client must already
			// have a number, so save it first.
			if (_Client != null && _Carte["no_membre"] == null)
			{
				long? noMembre = _Client.GetMembreNoMembre();
				if (noMembre == null)
					throw new LException("Le client de la carte de fidélité doit être enregistré avant elle");
				_Carte["no_membre"] = noMembre.Value;
			}
			base.Sauvegarde(ctx, controle);
		}
	}
}
