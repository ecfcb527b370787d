using LoadResources;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Adresses : les adresses Polaris (adresses) des membres exportés deviennent des adresses PrestaShop
	/// (addresses) de leur client, dans le pays de même code ISO. Une adresse sans membre est celle de la famille du
	/// client : elle va au chef de famille. La correspondance est la catégorie « adresses » que tient aussi
	/// l'importation des adresses ; une adresse PrestaShop du client au même lieu est reprise. Une adresse retirée
	/// est supprimée de PrestaShop.
	/// </summary>
	public class EAdresse : PrestaShopExporter
	{
		public EAdresse(PrestaShopWebService webService)
			: base(webService, "adresses", "adresses", "adresses")
		{
		}

		protected override string Requete()
		{
			// tl is the later change of address or member, so a member edit re-exports the
			// address. A family address goes to a non-quarantined member: the chief first, then
			// the lowest number. Members without mail are left out.
			return @"SELECT ad.no_adresses AS no, GREATEST(ad.t_lastmodif, mb.t_lastmodif) AS tl,
					CASE WHEN ad.quarantaine <> 0 OR mb.quarantaine <> 0 THEN 1 ELSE 0 END AS retire,
					mb.no_membre, mb.nom, mb.prenom, mb.tel1 AS tel_membre,
					ad.libelle, ad.raisonsociale, ad.adresse1, ad.adresse2, ad.adresse3, ad.code_postal, ad.ville, ad.tel1, ad.no_pays
				FROM adresses AS ad
				JOIN membre AS mb ON (mb.no_membre = COALESCE(ad.no_membre,
					(SELECT m2.no_membre FROM membre AS m2 JOIN familleclient AS fc ON (fc.no_familleclient = m2.no_familleclient)
						WHERE fc.no_adresses = ad.no_adresses AND m2.quarantaine = 0 ORDER BY COALESCE(m2.chef, 0) DESC, m2.no_membre LIMIT 1)))
				WHERE COALESCE(TRIM(mb.mail), '') <> ''";
		}

		protected override void Exporte(Ligne ligne)
		{
			// Needs the customer exported first. Otherwise the address is skipped, with a debug
			// log only.
			string client = IdDe(_WebService.ClientExporter, ligne.Long("no_membre"));
			if (client == null)
			{
				Ctx.Logs.Debug("Adresse n°{0} : le membre n°{1} n'est pas un client PrestaShop", ligne.No, ligne.Long("no_membre"));
				return;
			}
			// 0 means no country is set, so the reference shop's country is used.
			long noPays = ligne.Long("no_pays") != 0 ? ligne.Long("no_pays") : _WebService.Configuration.NoPaysMagRef;
			string pays = IdDe(_WebService.PaysExporter, noPays);
			if (pays == null)
			{
				Ctx.Logs.Warning("Adresse n°{0} non exportée : son pays (n°{1}) n'a pas de pays PrestaShop", ligne.No, noPays);
				return;
			}
			if (ligne.Texte("adresse1") == "" || ligne.Texte("ville") == "")
			{
				Ctx.Logs.Warning("Adresse n°{0} non exportée : PrestaShop exige une rue et une ville", ligne.No);
				return;
			}

			CustomerAddress adresse = Charge(ligne, client);
			bool creation = adresse.ID == null;
			Pose(adresse.CustomerID, client);
			Pose(adresse.CountryID, pays);
			// Empty alias and names fall back to a translated label or "-", so these fields are
			// never sent empty.
			Pose(adresse.Alias, NomPropre(ligne.Texte("libelle")) != "" ? NomPropre(ligne.Texte("libelle")) : LoadPack.Translate("Adresse"));
			Pose(adresse.Company, NomPropre(ligne.Texte("raisonsociale")));
			Pose(adresse.LastName, NomPropre(ligne.Texte("nom")) != "" ? NomPropre(ligne.Texte("nom")) : "-");
			Pose(adresse.FirstName, NomPropre(ligne.Texte("prenom")) != "" ? NomPropre(ligne.Texte("prenom")) : "-");
			Pose(adresse.Address1, ligne.Texte("adresse1"));
			Pose(adresse.Address2, (ligne.Texte("adresse2") + " " + ligne.Texte("adresse3")).Trim());
			Pose(adresse.PostCode, ligne.Texte("code_postal"));
			Pose(adresse.City, ligne.Texte("ville"));
			Pose(adresse.Phone, ligne.Texte("tel1") != "" ? ligne.Texte("tel1") : ligne.Texte("tel_membre"));
			// An existing address is stored only when Modifie reports a change.
			if (creation || Modifie(adresse.CustomerID, adresse.CountryID, adresse.Alias, adresse.Company, adresse.LastName, adresse.FirstName,
				adresse.Address1, adresse.Address2, adresse.PostCode, adresse.City, adresse.Phone))
				adresse.Store();
			// Written even when nothing was stored, so an address that Charge found is kept as
			// this one's.
			Mappage.Set(Ctx, ligne.No, adresse.ID);
		}

		protected override void Retire(Ligne ligne)
		{
			CustomerAddress adresse = new CustomerAddress(_WebService);
			// Deletes in PrestaShop only if the mapped address still loads. The mapping is removed
			// either way.
			if (adresse.Load(Mappage.Interne2Externe(Ctx, ligne.No)))
				adresse.Delete();
			Mappage.Delete(Ctx, ligne.No);
		}

		/// <summary>
		/// L'adresse PrestaShop de l'adresse Polaris : celle de la correspondance, sinon une adresse du client au même
		/// lieu (rue, code postal, ville) qui n'est pas déjà celle d'une autre adresse Polaris, sinon une nouvelle.
		/// </summary>
		private CustomerAddress Charge(Ligne ligne, string client)
		{
			CustomerAddress adresse = new CustomerAddress(_WebService);
			// A mapped address that now belongs to another customer is not reused.
			if (adresse.Load(Mappage.Interne2Externe(Ctx, ligne.No)) && adresse.CustomerID.Value == client)
				return adresse;
			string trouvee = null;
			adresse = new CustomerAddress(_WebService);
			adresse.ForEach(delegate
			{
				// Keeps only the first match that Libre accepts.
				if (trouvee == null && Libre(adresse.ID) && EgalSansCasse(adresse.Address1.Value, ligne.Texte("adresse1"))
					&& EgalSansCasse(adresse.PostCode.Value, ligne.Texte("code_postal")) && EgalSansCasse(adresse.City.Value, ligne.Texte("ville")))
					trouvee = adresse.ID;
			}, new WhereAssociator { new FilterRange("id_customer", client), new FilterRange("deleted", "0") });
			// A fresh instance, because the ForEach reused the previous one for each listed
			// address.
			adresse = new CustomerAddress(_WebService);
			if (trouvee != null)
				adresse.Load(trouvee);
			return adresse;
		}
	}
}
