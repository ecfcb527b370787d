using LoadResources;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Tailles : chaque taille Polaris (libtaille) devient la valeur de même libellé de l'attribut « Taille » des
	/// déclinaisons, correspondance « tailles ». Les tailles « . » et vides (articles sans taille) ne sont pas
	/// exportées. Une valeur est partagée par les tailles de même libellé : elle n'est ni renommée ni retirée.
	/// </summary>
	public class ETaille : PrestaShopExporter
	{
		/// <summary>Sorte de l'attribut « Taille » dans EProductOption.</summary>
		internal const long SorteTaille = 1;

		public ETaille(PrestaShopWebService webService)
			: base(webService, "tailles", "tailles", "tailles")
		{
		}

		protected override string Requete()
		{
			// A size labelled '.' or empty is reported as retired, so SyncChanges skips it. Retire
			// is not overridden, so nothing is removed from PrestaShop.
			return @"SELECT lt.no_libtaille AS no, lt.t_lastmodif AS tl,
					CASE WHEN lt.quarantaine <> 0 OR COALESCE(TRIM(lt.libelle), '') IN ('', '.') THEN 1 ELSE 0 END AS retire,
					TRIM(lt.libelle) AS libelle
				FROM libtaille AS lt";
		}

		protected override void Exporte(Ligne ligne)
		{
			EProductOption options = _WebService.ProductOptionExporter;
			string attribut = options.Attribut(SorteTaille, LoadPack.Translate("Taille"));
			// The value is looked up by label, so sizes with the same label map to the same
			// PrestaShop value.
			Mappage.Set(Ctx, ligne.No, options.Valeur(attribut, NomPropre(ligne.Texte("libelle"))));
		}
	}
}
