using System;
using System.Text;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Clients : les membres Polaris qui ont une adresse e-mail (membre) deviennent des clients PrestaShop
	/// (customers). La correspondance est la catégorie « clients » que tient aussi l'importation des clients ; un
	/// client PrestaShop de même e-mail est repris. Un membre retiré désactive son client.
	/// </summary>
	public class ECustomer : PrestaShopExporter
	{
		/// <summary>Bit « lettre d'information » de membre.flag.</summary>
		private const long FlagNewsletter = 0x01;

		public ECustomer(PrestaShopWebService webService)
			: base(webService, "clients", "clients", "clients")
		{
		}

		protected override string Requete()
		{
			// A member with a blank e-mail is never exported, nor withdrawn.
			return @"SELECT m.no_membre AS no, m.t_lastmodif AS tl, m.quarantaine AS retire,
					m.mail, m.nom, m.prenom, m.sexe, m.flag
				FROM membre AS m
				WHERE COALESCE(TRIM(m.mail), '') <> ''";
		}

		protected override void Exporte(Ligne ligne)
		{
			CustomerAccount client = Charge(ligne);
			bool creation = client.ID == null;
			if (creation)
			{
				// Mot de passe inutilisable (32 chiffres hexadécimaux : PrestaShop le prend pour une empreinte) : le
				// client choisit le sien par « mot de passe oublié ».
				client.Password.Value = Guid.NewGuid().ToString("N");
			}
			Pose(client.Email, ligne.Texte("mail"));
			Pose(client.LastName, Nom(ligne.Texte("nom")));
			// An empty first name takes the last name instead.
			Pose(client.FirstName, Nom(ligne.Texte("prenom") != "" ? ligne.Texte("prenom") : ligne.Texte("nom")));
			// Only Femme gives "2"; any other value gives "1".
			Pose(client.GenderID, ligne.Long("sexe") == (long)ralrifen_Clients.Sexe.Femme ? "2" : "1");
			client.Newsletter.Value = (ligne.Long("flag") & FlagNewsletter) != 0;
			// Re-enables a client withdrawn earlier.
			client.Active.Value = true;
			if (creation || Modifie(client.Email, client.LastName, client.FirstName, client.GenderID, client.Newsletter, client.Active))
				client.Store();
			Mappage.Set(Ctx, ligne.No, client.ID);
		}

		protected override void Retire(Ligne ligne)
		{
			CustomerAccount client = new CustomerAccount(_WebService);
			// Withdrawal only disables the client; the mapping stays.
			if (client.Load(Mappage.Interne2Externe(Ctx, ligne.No)) && client.Active.Value)
			{
				client.Active.Value = false;
				client.Store();
			}
		}

		/// <summary>
		/// Le client PrestaShop du membre : celui de la correspondance, sinon celui de même e-mail qui n'est pas
		/// déjà celui d'un autre membre, sinon un nouveau.
		/// </summary>
		private CustomerAccount Charge(Ligne ligne)
		{
			CustomerAccount client = new CustomerAccount(_WebService);
			if (client.Load(Mappage.Interne2Externe(Ctx, ligne.No)))
				return client;
			string trouve = null;
			// The delegate reads client.ID, so ForEach fills this same object for each client with
			// this e-mail; the first free one wins.
			client.ForEach(delegate
			{
				if (trouve == null && Libre(client.ID))
					trouve = client.ID;
			}, new FilterRange("email", ligne.Texte("mail")));
			// A new object, since the loop left the last client read in the old one.
			client = new CustomerAccount(_WebService);
			if (trouve != null)
				client.Load(trouve);
			return client;
		}

		/// <summary>
		/// Un nom tel que PrestaShop l'accepte : sans chiffres ni caractères spéciaux ; « - » s'il ne reste rien.
		/// </summary>
		private static string Nom(string texte)
		{
			StringBuilder nom = new StringBuilder();
			foreach (char c in texte)
				if (!char.IsDigit(c) && "!<>,;?=+()@#\"°{}_$%:".IndexOf(c) < 0)
					nom.Append(c);
			string resultat = nom.ToString().Trim();
			return resultat == "" ? "-" : resultat;
		}
	}
}
