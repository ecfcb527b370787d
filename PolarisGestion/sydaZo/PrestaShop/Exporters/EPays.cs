using System.Collections.Generic;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Pays : chaque pays Polaris (pays) est mis en correspondance, par son code ISO, avec le pays PrestaShop
	/// (countries) de même code, dans la catégorie « pays » que lit l'importation des adresses. Le pont ne crée pas
	/// de pays sur PrestaShop.
	/// </summary>
	public class EPays : PrestaShopExporter
	{
		/// <summary>Les pays PrestaShop par code ISO, lus une fois par passage.</summary>
		private Dictionary<string, string> _PaysParIso;

		public EPays(PrestaShopWebService webService)
			: base(webService, "pays", "pays", "pays")
		{
		}

		protected override void Prepare()
		{
			// Forgets the index so PrestaShop countries are read again on each pass.
			_PaysParIso = null;
		}

		protected override string Requete()
		{
			return @"SELECT p.no_pays AS no, p.t_lastmodif AS tl, p.quarantaine AS retire, UPPER(TRIM(p.codeiso)) AS iso
				FROM pays AS p";
		}

		protected override void Exporte(Ligne ligne)
		{
			if (_PaysParIso == null)
			{
				Country pays = new Country(_WebService);
				_PaysParIso = IndexParNom(pays, () => pays.IsoCode.Value);
			}
			string id;
			// The ISO code was trimmed and uppercased in the query. An unmatched country only logs
			// a warning and gets no mapping; no country is created.
			if (ligne.Texte("iso") != "" && _PaysParIso.TryGetValue(ligne.Texte("iso"), out id))
				Mappage.Set(Ctx, ligne.No, id);
			else
				Ctx.Logs.Warning("Le pays Polaris n°{0} (code ISO « {1} ») n'a pas de pays PrestaShop de même code", ligne.No, ligne.Texte("iso"));
		}
	}
}
