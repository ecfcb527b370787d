using System.Collections.Generic;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Articles (méthodes Natural et Strict) : chaque article publié du magasin de référence va sur le produit de son
	/// modèle (EModele). Dans un produit à déclinaisons, il devient une déclinaison (correspondance « declinaisons »)
	/// avec son code Polaris en référence, son EAN13, sa taille et ses niveaux en valeurs d'attributs et les photos
	/// de sa couleur ; la première déclinaison d'un produit est celle par défaut. Dans un produit sans déclinaison
	/// (modèle d'un seul article), son EAN13 va sur le produit. Dans les deux cas son code Polaris est sa référence
	/// fournisseur, et les photos de sa couleur sont envoyées au produit. Un article retiré perd sa déclinaison et sa
	/// référence fournisseur.
	/// </summary>
	public class EArticle : EProduitBase
	{
		/// <summary>
		/// All three names are "declinaisons", so the article's mapping holds the id of its
		/// combination.
		/// </summary>
		public EArticle(PrestaShopWebService webService)
			: base(webService, "declinaisons", "declinaisons", "articles")
		{
		}

		/// <summary>
		/// Oublie les photos vérifiées au passage précédent : ce passage vérifie à nouveau que les images des produits
		/// sont celles des photos.
		/// </summary>
		public void InitPhotoCache()
		{
			OubliePhotos();
		}

		protected override string Requete()
		{
			return RequeteArticles(null, null, null);
		}

		protected override void Exporte(Ligne ligne)
		{
			// An article whose model has no product yet is skipped, not failed. EModele re-exports
			// a model's articles as soon as it creates the product.
			string produit = _WebService.Modele_SimpleExporter.FindPrestaShopIDFor(ligne.Long("no_modele"));
			if (produit == null)
			{
				Ctx.Logs.Debug("Article n°{0} : son modèle n°{1} n'a pas de produit PrestaShop", ligne.No, ligne.Long("no_modele"));
				return;
			}
			// Runs before the branch so it happens for both product forms; the image ids are only
			// used to link a combination.
			List<string> images = Photos(produit, ligne.Long("no_sequencephoto"));
			// "0" is the supplier reference's combination when the product has no combinations.
			string declinaison = "0";
			// Strict always writes a combination, even for a one-article model. Natural does so
			// only for more than one published article, which matches EModele's OneReferenceOnly
			// filter (nb_references = 1).
			if (Config.CatalogMethod == PrestaShopCatalogMethod.Strict || ligne.Long("nb_references") > 1)
				declinaison = ExporteDeclinaison(ligne, produit, images);
			else
			{
				// A combination left from when the model had several articles is removed before
				// the EAN13 goes on the product.
				RetireDeclinaison(ligne.No);
				CatalogProduct detail = new CatalogProduct(_WebService);
				if (detail.Load(produit))
				{
					Pose(detail.Ean13, Ean13(ligne.Texte("ean13")));
					if (Modifie(detail.Ean13))
						detail.Store();
				}
			}
			// In both cases the Polaris code becomes the supplier reference, on the combination or
			// on "0".
			AssureFournisseur(ligne.No, ligne.Texte("code"), produit, declinaison);
		}

		protected override void Retire(Ligne ligne)
		{
			RetireDeclinaison(ligne.No);
			RetireFournisseur(ligne.No);
		}

		/// <summary>
		/// La déclinaison de l'article sur le produit, créée ou mise à jour ; rend son numéro.
		/// </summary>
		private string ExporteDeclinaison(Ligne ligne, string produit, List<string> images)
		{
			string code = ligne.Texte("code");
			CatalogCombination declinaison = new CatalogCombination(_WebService);
			// The mapping is ignored if the combination is gone or belongs to another product, for
			// example after the model's product was recreated.
			if (!declinaison.Load(Mappage.Interne2Externe(Ctx, ligne.No)) || declinaison.ProductID.Value != produit)
			{
				// Une déclinaison du produit de même référence qui n'est pas déjà celle d'un autre article est reprise.
				string trouvee = null;
				// An empty code would match every combination with an empty reference, so no
				// search is made.
				if (code != "")
					_WebService.ReadValues("combinations", "combination", new string[] { "id" }, delegate (Dictionary<string, string> valeurs)
					{
						// The first match not already mapped to another article wins.
						if (trouvee == null && Libre(valeurs["id"]))
							trouvee = valeurs["id"];
					}, null, new IFilter[] { new FilterRange("id_product", produit), new FilterRange("reference", code) });
				// A fresh object, so with no match (or a failed load) a new combination is
				// created.
				declinaison = new CatalogCombination(_WebService);
				if (trouvee != null)
					declinaison.Load(trouvee);
			}
			bool creation = declinaison.ID == null;
			Pose(declinaison.ProductID, produit);
			Pose(declinaison.Reference, NomPropre(code));
			Pose(declinaison.Ean13, Ean13(ligne.Texte("ean13")));
			// ReplaceValues sets the whole list, so attribute values and photos no longer due are
			// unlinked.
			declinaison.Associations.ProductOptionsID.ReplaceValues(ValeursAttributs(ligne));
			declinaison.Associations.ImagesID.ReplaceValues(images);
			if (creation || Modifie(declinaison.ProductID, declinaison.Reference, declinaison.Ean13, declinaison.Associations))
				declinaison.Store();
			// Set after Store so a new combination already has its id.
			Mappage.Set(Ctx, ligne.No, declinaison.ID);

			// Only a new combination can become the default, and only if the product has none yet.
			// It is stored a second time with the flag before the product points to it.
			if (creation)
			{
				CatalogProduct detail = new CatalogProduct(_WebService);
				if (detail.Load(produit) && detail.DefaultCombinationID.IsZero)
				{
					declinaison.IsDefault.Value = true;
					declinaison.Store();
					detail.DefaultCombinationID.Value = declinaison.ID;
					detail.Store();
				}
			}
			// The caller uses this id as the supplier reference's combination.
			return declinaison.ID;
		}

		/// <summary>
		/// Les valeurs d'attributs de l'article : sa taille, puis ses niveaux (jumelés ou un à un).
		/// </summary>
		private List<string> ValeursAttributs(Ligne ligne)
		{
			List<string> valeurs = new List<string>();
			// Size first, then levels. Ajoute drops a null id (value not on PrestaShop) and a
			// repeat, so no value is linked twice.
			Ajoute(valeurs, IdDe(_WebService.TailleExporter, ligne.Long("no_libtaille")));
			// With this option, one paired level taken from the article's no_critmod replaces the
			// four separate levels.
			if (AOption(PSSOptions.ActivateSmartLevelsLevel2025Ecsel))
				Ajoute(valeurs, IdDe(_WebService.NiveauJumele, ligne.Long("no_critmod")));
			else
				for (int rang = 1; rang <= 4; ++rang)
				{
					long niveau = ligne.Long("no_niveau" + rang);
					// ENiveau.Aucun marks an empty rank, which adds no value.
					if (niveau != ENiveau.Aucun)
						Ajoute(valeurs, IdDe(_WebService.NiveauExporter[rang - 1], niveau));
				}
			return valeurs;
		}

		private static void Ajoute(List<string> valeurs, string valeur)
		{
			if (valeur != null && !valeurs.Contains(valeur))
				valeurs.Add(valeur);
		}

		/// <summary>
		/// Supprime la déclinaison de l'article s'il en a une ; si c'était celle par défaut, le produit en reçoit une
		/// autre.
		/// </summary>
		private void RetireDeclinaison(long noArticle)
		{
			Combination declinaison = new Combination(_WebService);
			if (declinaison.Load(Mappage.Interne2Externe(Ctx, noArticle)))
			{
				// Read before Delete, because the product still needs a new default afterwards.
				bool parDefaut = declinaison.IsDefault.Value;
				string produit = declinaison.ProductID.Value;
				declinaison.Delete();
				Product detail = new Product(_WebService);
				if (parDefaut && detail.Load(produit))
					EModele.SetDefaultCombination(_WebService, detail);
			}
			// The mapping is dropped even when the combination could not be loaded, so no stale id
			// is tried again.
			Mappage.Delete(Ctx, noArticle);
		}

		/// <summary>
		/// Supprime ces déclinaisons du produit (il devient un produit sans déclinaison) et oublie leurs articles.
		/// </summary>
		internal void RetireDeclinaisons(string produit, List<string> declinaisons)
		{
			foreach (string id in declinaisons)
			{
				Combination declinaison = new Combination(_WebService);
				// Deleted by id, without loading it first.
				declinaison.__SetPrestaShopID(id);
				declinaison.Delete();
				long noArticle = Mappage.Externe2Interne(Ctx, id);
				// 0 means no article is mapped to this combination.
				if (noArticle != 0)
					Mappage.Delete(Ctx, noArticle);
			}
			// Sans déclinaison, la déclinaison par défaut est vide (et non 0) : c'est ainsi que la synchronisation
			// des stocks reconnaît un produit sans déclinaison.
			CatalogProduct detail = new CatalogProduct(_WebService);
			// Stored only when the default is not already empty.
			if (detail.Load(produit) && !detail.DefaultCombinationID.IsEmpty)
			{
				detail.DefaultCombinationID.Value = "";
				detail.Store();
			}
		}
	}
}
