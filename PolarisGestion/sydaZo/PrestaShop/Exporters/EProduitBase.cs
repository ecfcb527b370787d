using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using norroZo.Utilitaire;
using RepGestionSQL;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Base des exportateurs du catalogue qui écrivent des produits et ce qui s'y rattache : le produit d'un modèle
	/// (textes du site, marque, catégories, mots-clés, caractéristiques, groupe de taxes), les articles du magasin
	/// de référence (codes, publication, photos), la référence fournisseur d'un article (son code Polaris sous le
	/// fournisseur du pont, que lisent la synchronisation des stocks et la dépublication) et les photos de sa
	/// séquence envoyées en images du produit.
	/// </summary>
	public abstract class EProduitBase : PrestaShopExporter
	{
		/// <summary>Références fournisseur (product_suppliers) des articles, par no_article.</summary>
		private const string MappageFournisseurs = "fournisseurs_articles";
		/// <summary>
		/// Images envoyées, par ligne de séquence (no_listesequencephoto) : « produit:image:md5 » pour chaque produit
		/// qui a reçu la photo, séparés par « ; ».
		/// </summary>
		private const string MappagePhotos = "photos";

		/// <summary>Images des photos déjà vérifiées pendant ce passage, par « produit/séquence ».</summary>
		private readonly Dictionary<string, List<string>> _Photos = new Dictionary<string, List<string>>();

		protected EProduitBase(PrestaShopWebService webService, string nomMappage, string nomReprise, string libelle)
			: base(webService, nomMappage, nomReprise, libelle)
		{
		}

		#region Requêtes

		/// <summary>
		/// Colonnes du modèle m que lit RemplitProduit (avec les jointures JointuresModele) : code_modele,
		/// libelle_modele, description, summary, no_marque, no_sous_famille, no_famille, no_rayon, no_categorie1 à 4,
		/// no_groupe_taxe.
		/// </summary>
		protected const string ColonnesModele = @"TRIM(m.code_modele) AS code_modele,
					COALESCE(NULLIF(TRIM(sim.libelle), ''), NULLIF(TRIM(m.libelle), ''), TRIM(m.code_modele)) AS libelle_modele,
					sim.description, sim.summary, m.no_marque, m.no_sous_famille, sf.no_famille, f.no_rayon,
					m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_groupe_taxe";

		/// <summary>Modifications du modèle m qui changent son produit : le modèle, ses textes du site, ses thèmes.</summary>
		protected const string ModificationsModele = "m.t_lastmodif, sim.t_lastmodif, (SELECT MAX(tm.t_lastmodif) FROM thememodele AS tm WHERE tm.no_modele = m.no_modele)";

		protected string JointuresModele
		{
			get
			{
				return string.Format(@"LEFT JOIN si_modele AS sim ON (sim.no_modele = m.no_modele AND sim.no_si_site = {0} AND sim.quarantaine = 0)
				LEFT JOIN sous_famille AS sf ON (sf.no_sous_famille = m.no_sous_famille)
				LEFT JOIN famille AS f ON (f.no_famille = sf.no_famille)", _WebService.Configuration.NoSite);
			}
		}

		/// <summary>
		/// La saison d'une déclinaison couleur (alias c), quand les saisons sont exportées (critmod.no_saison).
		/// </summary>
		protected string ColonneSaison(string critmod)
		{
			// NULL::bigint keeps the no_saison column present and typed when seasons are not
			// exported.
			return _WebService.SaisonExporter != null ? critmod + ".no_saison" : "NULL::bigint";
		}

		/// <summary>
		/// Les articles publiés du magasin de référence compte tenu de la taille, du critmod, du modèle et de
		/// si_critmod (retire sinon), un par ligne : no (no_article), no_modele, no_critmod, no_libtaille, taille,
		/// no_niveau1 à 4, no_sequencephoto, code (type 0), ean13 (type 1), nb_references (articles publiés du
		/// modèle), et les colonnes et jointures données (alias a, c, m, lt, sic).
		/// </summary>
		protected string RequeteArticles(string colonnes, string jointures, string modifications)
		{
			// Published means the article and critmod are not quarantined and si_critmod is absent
			// or published. The size label must also be neither empty nor ".". With no libtaille
			// row the label is '', so the article is withdrawn.
			const string publie = "{0}.quarantaine = 0 AND {1}.quarantaine = 0 AND COALESCE({2}.published, 1) <> 0 AND COALESCE(TRIM({3}.libelle), '') NOT IN ('', '.')";
			// Code and photo changes (cd.tl, ph.tl) also re-export the article. GREATEST ignores
			// their NULLs.
			return string.Format(@"SELECT a.no_article AS no,
					GREATEST(a.t_lastmodif, c.t_lastmodif, m.t_lastmodif, sic.t_lastmodif, lt.t_lastmodif, cd.tl, ph.tl{0}) AS tl,
					CASE WHEN {1} AND m.quarantaine = 0 THEN 0 ELSE 1 END AS retire,
					c.no_modele, a.no_critmod, a.no_libtaille, TRIM(lt.libelle) AS taille,
					c.no_niveau1, c.no_niveau2, c.no_niveau3, c.no_niveau4, c.no_sequencephoto, cd.code, cd.ean13,
					(SELECT COUNT(*) FROM article AS a2
						JOIN critmod AS c2 ON (c2.no_critmod = a2.no_critmod)
						LEFT JOIN si_critmod AS sic2 ON (sic2.no_critmod = c2.no_critmod AND sic2.no_si_site = {2})
						LEFT JOIN libtaille AS lt2 ON (lt2.no_libtaille = a2.no_libtaille)
						WHERE c2.no_modele = c.no_modele AND a2.no_magasin = {3} AND {4}) AS nb_references{5}
				FROM article AS a
				JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
				JOIN modele AS m ON (m.no_modele = c.no_modele)
				LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille)
				LEFT JOIN si_critmod AS sic ON (sic.no_critmod = c.no_critmod AND sic.no_si_site = {2})
				LEFT JOIN LATERAL (SELECT MAX(TRIM(co.code)) FILTER (WHERE co.type = 0) AS code, MAX(TRIM(co.code)) FILTER (WHERE co.type = 1) AS ean13,
						MAX(GREATEST(cc.t_lastmodif, co.t_lastmodif)) AS tl
					FROM critcode AS cc JOIN code AS co ON (co.no_code = cc.no_code)
					WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille) AS cd ON TRUE
				LEFT JOIN LATERAL (SELECT MAX(GREATEST(l.t_lastmodif, p.t_lastmodif)) AS tl
					FROM listesequencephoto AS l JOIN photo AS p ON (p.no_photo = l.no_photo)
					WHERE l.no_sequencephoto = c.no_sequencephoto) AS ph ON TRUE
				{6}
				WHERE a.no_magasin = {3}",
				modifications == null ? "" : ", " + modifications,
				string.Format(publie, "a", "c", "sic", "lt"),
				_WebService.Configuration.NoSite,
				_WebService.Configuration.NoMagasinRef,
				string.Format(publie, "a2", "c2", "sic2", "lt2"),
				colonnes == null ? "" : ", " + colonnes,
				jointures ?? "");
		}

		#endregion

		#region Produits

		/// <summary>
		/// Le produit PrestaShop de l'objet Polaris : celui de la correspondance, sinon un produit de même référence
		/// qui n'est pas déjà celui d'un autre, sinon un nouveau.
		/// </summary>
		protected CatalogProduct ChargeProduit(long no, string reference)
		{
			CatalogProduct produit = new CatalogProduct(_WebService);
			// The mapped product comes first. A product with the same reference is used only if
			// Libre accepts its ID.
			if (produit.Load(Mappage.Interne2Externe(Ctx, no)))
				return produit;
			string trouve = null;
			// An empty reference skips the search and leads to a new product.
			if (reference != "")
				_WebService.ReadValues("products", "product", new string[] { "id" }, delegate (Dictionary<string, string> valeurs)
				{
					if (trouve == null && Libre(valeurs["id"]))
						trouve = valeurs["id"];
				}, null, new IFilter[] { new FilterRange("reference", reference) });
			// With nothing found, the fresh instance keeps a null ID, and RemplitProduit treats it
			// as a creation.
			produit = new CatalogProduct(_WebService);
			if (trouve != null)
				produit.Load(trouve);
			return produit;
		}

		/// <summary>
		/// Remplit le produit d'après les colonnes du modèle (no_modele, ColonnesModele, no_collection, no_saison) ; vrai s'il
		/// est à enregistrer (nouveau ou changé).
		/// </summary>
		protected bool RemplitProduit(CatalogProduct produit, Ligne ligne, string nom, string reference)
		{
			bool creation = produit.ID == null;
			Pose(produit.Name, nom);
			// The friendly URL is regenerated only on creation, when it is empty, or when the name
			// changed. This way existing links survive other edits.
			if (creation || produit.LinkRewrite.GetValue(Langue) == "" || Modifie(produit.Name))
				Pose(produit.LinkRewrite, LienReecrit(nom));
			// An empty site text leaves the text already on PrestaShop.
			if (ligne.Texte("description") != "")
				Pose(produit.Description, ligne.Texte("description"));
			if (ligne.Texte("summary") != "")
				Pose(produit.DescriptionShort, ligne.Texte("summary"));
			Pose(produit.Reference, NomPropre(reference));
			// A brand that is not exported gives "0", meaning no manufacturer.
			Pose(produit.ManufacturerID, IdDe(_WebService.MarqueExporter, ligne.Long("no_marque")) ?? "0");

			// The root comes first, and the default category is the last one added. For example,
			// root, rayon and famille with no exported sous-famille make famille the default.
			List<string> categories = new List<string> { Config.RootCategoryID };
			if (AOption(PSSOptions.ActivateSmartCategoriesSynchronisation))
			{
				// CategoryIndex 1 to 4 picks the matching no_categorieN column. Any other value
				// uses rayon, famille and sous-famille.
				if (Config.CategoryIndex >= 1 && Config.CategoryIndex <= 4)
					AjouteCategorie(categories, _WebService.CategorieNoExporter, ligne.Long("no_categorie" + Config.CategoryIndex.ToString(CultureInfo.InvariantCulture)));
				else
				{
					AjouteCategorie(categories, _WebService.CategorieRayonExporter, ligne.Long("no_rayon"));
					AjouteCategorie(categories, _WebService.CategorieFamilleExporter, ligne.Long("no_famille"));
					AjouteCategorie(categories, _WebService.CategorieRFSExporter, ligne.Long("no_sous_famille"));
				}
			}
			// Replaced as a whole, so categories removed in Polaris leave the product.
			produit.Associations.CategoriesID.ReplaceValues(categories);
			Pose(produit.DefaultCategoryID, categories[categories.Count - 1]);

			if (AOption(PSSOptions.ActivateTags))
			{
				List<string> tags = new List<string>();
				// Themes come in a fixed order, and themes that are not exported or are duplicates
				// are skipped.
				foreach (long theme in Ctx.SqlQueryListInt64(string.Format(@"SELECT tm.no_theme FROM thememodele AS tm JOIN theme AS t ON (t.no_theme = tm.no_theme)
					WHERE tm.no_modele = {0} AND tm.quarantaine = 0 AND t.quarantaine = 0 ORDER BY tm.no_theme", ligne.Long("no_modele"))))
				{
					string tag = IdDe(_WebService.TagExporter, theme);
					if (tag != null && !tags.Contains(tag))
						tags.Add(tag);
				}
				produit.Associations.TagsID.ReplaceValues(tags);
			}

			if (_WebService.InformationsEtendues != null)
			{
				// One value per feature ID, in a stable sorted order from one pass to the next.
				SortedDictionary<string, string> caracteristiques = new SortedDictionary<string, string>();
				AjouteCaracteristique(caracteristiques, EInfosEtendues.Collection, _WebService.CollectionExporter, ligne.Long("no_collection"));
				AjouteCaracteristique(caracteristiques, EInfosEtendues.Saison, _WebService.SaisonExporter, ligne.Long("no_saison"));
				AjouteCaracteristique(caracteristiques, EInfosEtendues.RFS, _WebService.RFSExporter, ligne.Long("no_sous_famille"));
				// Cleared and refilled, so features that are no longer exported are dropped.
				produit.Associations.Features.Clear();
				foreach (KeyValuePair<string, string> caracteristique in caracteristiques)
					produit.Associations.Features.Add(caracteristique.Key, caracteristique.Value);
			}

			string taxes = Config.GetGroupeTaxeOnPrestaShop(ligne.Long("no_groupe_taxe"), false);
			// A tax group with no PrestaShop counterpart leaves the product's current group.
			if (taxes != "")
				Pose(produit.TaxRulesGroupID, taxes);
			// Un produit que la synchronisation des stocks désactive faute de stock n'est pas réactivé ici.
			if (creation || !AOption(PSSOptions.DoNotDisableCombinationlessProducts))
				produit.Active.Value = true;

			return creation || produit.Associations.ContenuModifie || Modifie(produit.Name, produit.LinkRewrite, produit.Description, produit.DescriptionShort,
				produit.Reference, produit.Ean13, produit.ManufacturerID, produit.DefaultCategoryID, produit.TaxRulesGroupID, produit.Active);
		}

		private static void AjouteCategorie(List<string> categories, PrestaShopExporter exportateur, long no)
		{
			string id = IdDe(exportateur, no);
			if (id != null && !categories.Contains(id))
				categories.Add(id);
		}

		private void AjouteCaracteristique(SortedDictionary<string, string> caracteristiques, long sorte, PrestaShopExporter exportateur, long no)
		{
			string valeur = IdDe(exportateur, no);
			// The feature is looked up only when its value was exported.
			string caracteristique = valeur == null ? null : IdDe(_WebService.InformationsEtendues, sorte);
			if (caracteristique != null)
				caracteristiques[caracteristique] = valeur;
		}

		/// <summary>Le désactive (objet retiré) ; sa correspondance est gardée pour le réactiver.</summary>
		protected void DesactiveProduit(long no)
		{
			CatalogProduct produit = new CatalogProduct(_WebService);
			// Stores only an active product, so repeated withdrawals write nothing.
			if (produit.Load(Mappage.Interne2Externe(Ctx, no)) && produit.Active.Value)
			{
				produit.Active.Value = false;
				produit.Store();
			}
		}

		/// <summary>Le code EAN13 tel que PrestaShop l'accepte (au plus 13 chiffres), sinon vide.</summary>
		protected static string Ean13(string code)
		{
			// Only the length and digits are checked, not the check digit. For example,
			// "3012345678901" is kept, while a 14-digit code or "12A" gives "".
			if (code.Length == 0 || code.Length > 13)
				return "";
			foreach (char c in code)
				if (c < '0' || c > '9')
					return "";
			return code;
		}

		#endregion

		#region Références fournisseur

		/// <summary>
		/// La référence fournisseur de l'article : son code Polaris sous le fournisseur du pont, pour le produit et
		/// sa déclinaison (0 : le produit sans déclinaison).
		/// </summary>
		protected void AssureFournisseur(long noArticle, string code, string produit, string declinaison)
		{
			string fournisseur = _WebService.Configuration.PrestaShopSupplierID;
			// With no bridge supplier or no code, nothing is written and any existing reference is
			// left as is.
			if (string.IsNullOrEmpty(fournisseur) || code == "")
				return;
			MegaMappageCategory mappage = _WebService.Mappage.GetCategory(Ctx, MappageFournisseurs);
			ProductSupplier reference = new ProductSupplier(_WebService);
			if (!reference.Load(mappage.Interne2Externe(Ctx, noArticle)))
			{
				string trouvee = null;
				_WebService.ReadValues("product_suppliers", "product_supplier", new string[] { "id", "id_product" }, delegate (Dictionary<string, string> valeurs)
				{
					// The search is filtered by supplier and code. Only a reference already on
					// this product is taken, so the same code on another product is not moved.
					if (trouvee == null && valeurs["id_product"] == produit)
						trouvee = valeurs["id"];
				}, null, new IFilter[] { new FilterRange("id_supplier", fournisseur), new FilterRange("product_supplier_reference", code) });
				reference = new ProductSupplier(_WebService);
				if (trouvee != null)
					reference.Load(trouvee);
			}
			bool creation = reference.ID == null;
			Pose(reference.ProductID, produit);
			Pose(reference.CombinationID, declinaison);
			Pose(reference.SupplierID, fournisseur);
			Pose(reference.Reference, code);
			// La synchronisation des stocks ne revoit que les articles modifiés depuis son dernier passage : un
			// article qui arrive sur un produit ou une déclinaison doit recevoir son prix et son stock au suivant.
			bool arrivee = creation || Modifie(reference.ProductID, reference.CombinationID);
			// Stored only when something changed.
			if (arrivee || Modifie(reference.SupplierID, reference.Reference))
				reference.Store();
			if (arrivee)
				_WebService.MarkResyncAllStocks();
			mappage.Set(Ctx, noArticle, reference.ID);
		}

		/// <summary>Supprime la référence fournisseur de l'article.</summary>
		protected void RetireFournisseur(long noArticle)
		{
			MegaMappageCategory mappage = _WebService.Mappage.GetCategory(Ctx, MappageFournisseurs);
			ProductSupplier reference = new ProductSupplier(_WebService);
			if (reference.Load(mappage.Interne2Externe(Ctx, noArticle)))
				reference.Delete();
			// The mapping is removed even when the reference is already gone on PrestaShop.
			mappage.Delete(Ctx, noArticle);
		}

		#endregion

		#region Photos

		/// <summary>Oublie les photos vérifiées : le passage suivant les vérifie à nouveau.</summary>
		protected void OubliePhotos()
		{
			_Photos.Clear();
		}

		/// <summary>
		/// Les images du produit pour les photos de la séquence, dans l'ordre de la séquence : celles déjà envoyées
		/// si elles sont toujours sur le produit et que la photo n'a pas changé (md5), sinon envoyées (l'ancienne
		/// image est alors supprimée). Vérifiées une fois par passage pour un produit et une séquence.
		/// </summary>
		protected List<string> Photos(string produit, long noSequence)
		{
			List<string> images;
			string cle = produit + "/" + noSequence.ToString(CultureInfo.InvariantCulture);
			// Sequence 0 means no photos. An empty list is returned and not cached, and the
			// product's images are left untouched.
			if (noSequence == 0)
				return new List<string>();
			if (_Photos.TryGetValue(cle, out images))
				return images;

			List<object[]> photos = new List<object[]>();
			Ctx.SQLReader(string.Format(@"SELECT l.no_listesequencephoto, l.no_photo, COALESCE(p.md5, '')
				FROM listesequencephoto AS l JOIN photo AS p ON (p.no_photo = l.no_photo)
				WHERE l.no_sequencephoto = {0} AND l.quarantaine = 0 AND p.quarantaine = 0
				ORDER BY l.index, l.no_listesequencephoto", noSequence), delegate (SQLReaderResult result)
			{
				// A photo with no md5 gets "", so it matches only a sending also recorded with "".
				photos.Add(new object[] { result.DataReader.GetInt64(0), result.DataReader.GetInt64(1), result.DataReader.GetString(2) });
			});

			images = new List<string>();
			HashSet<string> existantes = new HashSet<string>();
			CatalogProduct detail = new CatalogProduct(_WebService);
			// Product images are read only when there are photos to check.
			if (photos.Count > 0 && detail.Load(produit))
				existantes.UnionWith(detail.Associations.ImagesID);
			MegaMappageCategory mappage = _WebService.Mappage.GetCategory(Ctx, MappagePhotos);
			foreach (object[] photo in photos)
			{
				long ligneSequence = (long)photo[0];
				string md5 = (string)photo[2];
				// One mapping per sequence line covers every product that received it. For
				// example, "12:345:m1;40:377:m2" means product 12 has image 345 with md5 m1.
				Dictionary<string, string[]> envois = LitEnvois(mappage.Interne2Externe(Ctx, ligneSequence));
				string[] envoi;
				envois.TryGetValue(produit, out envoi);
				// The image is reused only when the md5 is unchanged and the image is still on the
				// product. An image deleted on PrestaShop is sent again.
				if (envoi != null && envoi[1] == md5 && existantes.Contains(envoi[0]))
				{
					images.Add(envoi[0]);
					continue;
				}
				string image = EnvoieImage(produit, (long)photo[1]);
				if (image == null)
					continue;
				// The old image is deleted only after the new one is sent, so the product is never
				// left without it.
				if (envoi != null && existantes.Contains(envoi[0]))
					SupprimeImage(produit, envoi[0]);
				envois[produit] = new string[] { image, md5 };
				// Written after each photo, so uploads already done are kept if a later photo
				// fails.
				mappage.Set(Ctx, ligneSequence, EcritEnvois(envois));
				images.Add(image);
			}
			_Photos[cle] = images;
			return images;
		}

		private static Dictionary<string, string[]> LitEnvois(string texte)
		{
			Dictionary<string, string[]> envois = new Dictionary<string, string[]>();
			foreach (string envoi in (texte ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parties = envoi.Split(':');
				// Entries without exactly three parts are dropped when read.
				if (parties.Length == 3)
					envois[parties[0]] = new string[] { parties[1], parties[2] };
			}
			return envois;
		}

		private static string EcritEnvois(Dictionary<string, string[]> envois)
		{
			List<string> textes = new List<string>();
			foreach (KeyValuePair<string, string[]> envoi in envois)
				textes.Add(envoi.Key + ":" + envoi.Value[0] + ":" + envoi.Value[1]);
			return string.Join(";", textes);
		}

		/// <summary>
		/// Envoie la photo en image du produit (POST images/products/{id}, formulaire multipart au champ « image ») ;
		/// rend le numéro de l'image, ou null si la photo n'a pas d'image dans un format que PrestaShop accepte.
		/// </summary>
		private string EnvoieImage(string produit, long noPhoto)
		{
			byte[] octets;
			using (Stream photo = MetierSequencePhoto.GetPhotoStream(Ctx, noPhoto, PhotoSize.DbValue))
			{
				if (photo == null)
					return null;
				using (MemoryStream copie = new MemoryStream())
				{
					photo.CopyTo(copie);
					octets = copie.ToArray();
				}
			}
			string type = TypeImage(octets);
			if (type == null)
			{
				Ctx.Logs.Warning("La photo n°{0} n'est ni un JPEG, ni un PNG, ni un GIF : elle n'est pas envoyée à PrestaShop", noPhoto);
				return null;
			}

			// A random boundary keeps the separator from appearing inside the image bytes.
			string limite = "----Polaris" + Guid.NewGuid().ToString("N");
			byte[] debut = Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"image\"; filename=\"photo{1}.{2}\"\r\nContent-Type: image/{2}\r\n\r\n", limite, noPhoto, type));
			byte[] fin = Encoding.UTF8.GetBytes("\r\n--" + limite + "--\r\n");
			try
			{
				WebRequest requete = _WebService.GetWebClient().GetWebRequest(Config.URL + "images/products/" + produit);
				requete.Method = "POST";
				requete.ContentType = "multipart/form-data; boundary=" + limite;
				// Must equal the exact byte count of the three writes below.
				requete.ContentLength = debut.Length + octets.Length + fin.Length;
				using (Stream envoi = requete.GetRequestStream())
				{
					envoi.Write(debut, 0, debut.Length);
					envoi.Write(octets, 0, octets.Length);
					envoi.Write(fin, 0, fin.Length);
				}
				using (WebResponse reponse = requete.GetResponse())
				using (Stream flux = _WebService.CopyAndCloseToTmpStream(reponse.GetResponseStream()))
				{
					XmlReaderSettings reglages = new XmlReaderSettings();
					reglages.IgnoreWhitespace = true;
					reglages.IgnoreComments = true;
					using (XmlReader lecteur = XmlReader.Create(flux, reglages))
					{
						// The response header is read before the image node.
						_WebService.ReadHeader(lecteur, flux);
						XmlNode id = XmlUtils.XmlFindChild(new XmlDocument().ReadNode(lecteur), "id");
						if (id == null || id.InnerText.Trim() == "")
							throw new PrestaShopReponseNonAttendue("Réponse prestashop erronée : l'image envoyée n'a pas de numéro", _WebService.GetWebClient(), flux);
						return id.InnerText.Trim();
					}
				}
			}
			catch (WebException e)
			{
				throw new PrestaShopException(e);
			}
		}

		/// <summary>Supprime une image du produit (déjà absente : rien à faire).</summary>
		private void SupprimeImage(string produit, string image)
		{
			try
			{
				WebRequest requete = _WebService.GetWebClient().GetWebRequest(Config.URL + "images/products/" + produit + "/" + image);
				requete.Method = "DELETE";
				// The response is closed right away so the connection is released.
				requete.GetResponse().Close();
			}
			catch (WebException e)
			{
				PrestaShopException erreur = new PrestaShopException(e);
				// A 404 means the image is already gone, which is the desired result.
				if (erreur.StatusCode != HttpStatusCode.NotFound)
					throw erreur;
			}
		}

		/// <summary>jpeg, png ou gif selon les premiers octets ; null pour un autre format.</summary>
		private static string TypeImage(byte[] octets)
		{
			// These are the standard signatures: FF D8 FF for JPEG, 89 "PNG" for PNG and "GIF8"
			// for GIF.
			if (octets.Length >= 3 && octets[0] == 0xFF && octets[1] == 0xD8 && octets[2] == 0xFF)
				return "jpeg";
			if (octets.Length >= 4 && octets[0] == 0x89 && octets[1] == 0x50 && octets[2] == 0x4E && octets[3] == 0x47)
				return "png";
			if (octets.Length >= 4 && octets[0] == 'G' && octets[1] == 'I' && octets[2] == 'F' && octets[3] == '8')
				return "gif";
			return null;
		}

		#endregion
	}
}
