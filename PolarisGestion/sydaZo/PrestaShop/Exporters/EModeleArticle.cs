using System.Linq;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Articles en produits (méthode Unstrict) : chaque article publié du magasin de référence devient un produit
	/// PrestaShop sans déclinaison, au nom de son modèle, de sa couleur (critmod) et de sa taille, avec son code, son EAN13, sa référence
	/// fournisseur et les photos de sa couleur ; correspondance « produits_articles ». Un article retiré désactive son
	/// produit.
	/// </summary>
	public class EModeleArticle : EProduitBase
	{
		public EModeleArticle(PrestaShopWebService webService)
			: base(webService, "produits_articles", "produits_articles", "articles en produits")
		{
		}

		/// <summary>
		/// Le numéro du produit PrestaShop de l'article, ou null s'il n'a pas été exporté.
		/// </summary>
		public string FindPrestaShopIDFor(long no_article)
		{
			string id = Mappage.Interne2Externe(Ctx, no_article);
			return string.IsNullOrEmpty(id) ? null : id;
		}

		protected override void Prepare()
		{
			// Clears the photo cache so that each pass checks the product images again.
			OubliePhotos();
		}

		protected override string Requete()
		{
			return RequeteArticles(ColonnesModele + ", TRIM(c.libelle) AS couleur, c.no_collection, " + ColonneSaison("c") + " AS no_saison", JointuresModele, ModificationsModele);
		}

		protected override void Exporte(Ligne ligne)
		{
			string code = ligne.Texte("code");
			// An article with no type-0 code takes its model's code as its product reference.
			// AssureFournisseur then gets an empty code and writes no supplier reference.
			string reference = code != "" ? code : ligne.Texte("code_modele");
			CatalogProduct produit = ChargeProduit(ligne.No, reference);
			Pose(produit.Ean13, Ean13(ligne.Texte("ean13")));
			string nom = string.Join(" ", new string[] { ligne.Texte("libelle_modele"), ligne.Texte("couleur"), ligne.Texte("taille") }.Where(t => t != ""));
			if (RemplitProduit(produit, ligne, NomPropre(nom), reference))
				produit.Store();
			// The mapping is written even when nothing was stored, so an existing product matched
			// by reference is claimed here.
			Mappage.Set(Ctx, ligne.No, produit.ID);
			// Runs after the product has its ID. A new product only gets one when it is stored,
			// and RemplitProduit always asks for a store on creation.
			Photos(produit.ID, ligne.Long("no_sequencephoto"));
			AssureFournisseur(ligne.No, code, produit.ID, "0");
		}

		protected override void Retire(Ligne ligne)
		{
			DesactiveProduit(ligne.No);
		}
	}
}
