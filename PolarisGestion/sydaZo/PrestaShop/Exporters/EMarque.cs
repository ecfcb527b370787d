using System.Collections.Generic;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Marques : les marques Polaris (marque, libellé du site dans si_marque) deviennent des marques PrestaShop
	/// (manufacturers), correspondance « marques » ; une marque PrestaShop de même nom est reprise. Une marque
	/// retirée est désactivée.
	/// </summary>
	public class EMarque : PrestaShopExporter
	{
		/// <summary>Les marques PrestaShop par nom, lues une fois par passage.</summary>
		private Dictionary<string, string> _MarquesParNom;

		public EMarque(PrestaShopWebService webService)
			: base(webService, "marques", "marques", "marques")
		{
		}

		protected override void Prepare()
		{
			// Emptied each pass so brands created on PrestaShop since then are found.
			_MarquesParNom = null;
		}

		protected override string Requete()
		{
			// The site label wins over the brand's own name unless it is blank.
			return string.Format(@"SELECT ma.no_marque AS no, GREATEST(ma.t_lastmodif, sim.t_lastmodif) AS tl, ma.quarantaine AS retire,
					COALESCE(NULLIF(TRIM(sim.libelle), ''), TRIM(ma.nom)) AS nom
				FROM marque AS ma
				LEFT JOIN si_marque AS sim ON (sim.no_marque = ma.no_marque AND sim.no_si_site = {0} AND sim.quarantaine = 0)", _WebService.Configuration.NoSite);
		}

		protected override void Exporte(Ligne ligne)
		{
			// The lookup key is this same processed name that is stored, so a reused brand is
			// found again by name.
			string nom = NomPropre(ligne.Texte("nom"), 64);
			if (nom == "")
			{
				Ctx.Logs.Warning("Marque n°{0} non exportée : elle n'a pas de nom", ligne.No);
				return;
			}
			Manufacturer marque = new Manufacturer(_WebService);
			if (!marque.Load(Mappage.Interne2Externe(Ctx, ligne.No)))
			{
				if (_MarquesParNom == null)
				{
					Manufacturer lue = new Manufacturer(_WebService);
					// All manufacturers, read once, only when an unmapped brand needs a lookup.
					_MarquesParNom = IndexParNom(lue, () => lue.Name.Value);
				}
				string id;
				marque = new Manufacturer(_WebService);
				if (_MarquesParNom.TryGetValue(nom, out id) && Libre(id))
					marque.Load(id);
			}
			bool creation = marque.ID == null;
			Pose(marque.Name, nom);
			marque.Active.Value = true;
			if (creation || Modifie(marque.Name, marque.Active))
				marque.Store();
			Mappage.Set(Ctx, ligne.No, marque.ID);
		}

		protected override void Retire(Ligne ligne)
		{
			Manufacturer marque = new Manufacturer(_WebService);
			// Withdrawal only disables the brand; the mapping stays.
			if (marque.Load(Mappage.Interne2Externe(Ctx, ligne.No)) && marque.Active.Value)
			{
				marque.Active.Value = false;
				marque.Store();
			}
		}
	}
}
