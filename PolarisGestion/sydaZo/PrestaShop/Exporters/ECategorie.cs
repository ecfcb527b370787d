using System.Collections.Generic;
using System.Globalization;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Catégories : une classification Polaris devient un arbre de catégories PrestaShop sous la catégorie racine du
	/// site (rayons, leurs familles, leurs sous-familles ; ou une des catégories 1 à 4 des modèles), avec les textes
	/// du site (si_rayon…). Correspondance par table (« rayons », « familles », « sous_familles », « categorieN ») ;
	/// une catégorie PrestaShop de même nom sous le même parent est reprise. Une catégorie retirée est désactivée.
	/// </summary>
	public class ECategorie : PrestaShopExporter
	{
		/// <summary>
		/// Fixe and Categorie both read the categorieN table given by the index.
		/// </summary>
		public enum Mode
		{
			/// <summary>La catégorie Polaris d'index fixe (1 à 4), comme Categorie.</summary>
			Fixe,
			/// <summary>Les rayons, sous la racine.</summary>
			Rayon,
			/// <summary>Les familles, sous leur rayon.</summary>
			Famille,
			/// <summary>Les sous-familles, sous leur famille.</summary>
			RFS,
			/// <summary>La catégorie Polaris (categorie1 à categorie4) de l'index donné, sous la racine.</summary>
			Categorie
		}

		private readonly Mode _Mode;
		private readonly int _Index;
		/// <summary>Les catégories PrestaShop par nom, par parent, lues une fois par passage.</summary>
		private readonly Dictionary<string, Dictionary<string, string>> _EnfantsParParent = new Dictionary<string, Dictionary<string, string>>();

		public ECategorie(PrestaShopWebService webService, Mode mode, int index)
			: base(webService, Table(mode, index), Table(mode, index), Table(mode, index))
		{
			_Mode = mode;
			_Index = index;
		}

		/// <summary>
		/// La table Polaris du mode (rayon, famille, sous_famille, categorieN) ; null pour un index hors de 1 à 4.
		/// </summary>
		private static string TablePolaris(Mode mode, int index)
		{
			switch (mode)
			{
				case Mode.Rayon:
					return "rayon";
				case Mode.Famille:
					return "famille";
				case Mode.RFS:
					return "sous_famille";
				default:
					// Categorie with index 3 gives "categorie3"; index 0 or 5 gives null.
					return index >= 1 && index <= 4 ? "categorie" + index.ToString(CultureInfo.InvariantCulture) : null;
			}
		}

		/// <summary>Nom de la correspondance : la table Polaris au pluriel.</summary>
		private static string Table(Mode mode, int index)
		{
			string table = TablePolaris(mode, index);
			if (table == null)
				return "categories_sans_index";
			// For example, "sous_famille" becomes "sous_familles", while "categorie2" stays as it
			// is.
			return table.StartsWith("categorie") ? table : table + "s";
		}

		/// <summary>Profondeur sous la racine, et exportateur du parent.</summary>
		private int Profondeur
		{
			// Rayon and categoryN sit at depth 1, Famille at 2, RFS at 3.
			get { return _Mode == Mode.Famille ? 2 : _Mode == Mode.RFS ? 3 : 1; }
		}

		private PrestaShopExporter ExportateurParent
		{
			// Null for modes under the root: their parent column is 0, so this is never asked for.
			get { return _Mode == Mode.Famille ? _WebService.CategorieRayonExporter : _Mode == Mode.RFS ? _WebService.CategorieFamilleExporter : null; }
		}

		protected override void Prepare()
		{
			// Emptied each pass so categories created or renamed on PrestaShop since the last pass
			// are seen.
			_EnfantsParParent.Clear();
		}

		protected override string Requete()
		{
			string table = TablePolaris(_Mode, _Index);
			if (table == null)
				return "SELECT NULL::bigint AS no, NULL::timestamp AS tl, 0 AS retire WHERE FALSE";
			string parent = _Mode == Mode.Famille ? "t.no_rayon" : _Mode == Mode.RFS ? "t.no_famille" : "0::bigint";
			// GREATEST skips NULL, so a missing site row leaves the table's own date. The site
			// label wins unless it is blank.
			return string.Format(@"SELECT t.no_{0} AS no, GREATEST(t.t_lastmodif, s.t_lastmodif) AS tl, t.quarantaine AS retire,
					COALESCE(NULLIF(TRIM(s.libelle), ''), TRIM(t.libelle)) AS libelle, s.description, {1} AS parent
				FROM {0} AS t
				LEFT JOIN si_{0} AS s ON (s.no_{0} = t.no_{0} AND s.no_si_site = {2} AND s.quarantaine = 0)", table, parent, _WebService.Configuration.NoSite);
		}

		protected override void Exporte(Ligne ligne)
		{
			string nom = NomPropre(ligne.Texte("libelle"));
			if (nom == "")
			{
				Ctx.Logs.Warning("Catégorie {0} n°{1} non exportée : elle n'a pas de libellé", TablePolaris(_Mode, _Index), ligne.No);
				return;
			}
			// Root and depth 1 are also the fallback when the parent is not exported.
			string parent = Config.RootCategoryID;
			int profondeur = 1;
			if (ligne.Long("parent") != 0)
			{
				string idParent = IdDe(ExportateurParent, ligne.Long("parent"));
				if (idParent != null)
				{
					parent = idParent;
					profondeur = Profondeur;
				}
				else
					Ctx.Logs.Warning("Catégorie {0} n°{1} : son parent n'est pas sur PrestaShop, elle est mise sous la racine", TablePolaris(_Mode, _Index), ligne.No);
			}

			CatalogCategory categorie = Charge(ligne.No, nom, parent);
			bool creation = categorie.ID == null;
			Pose(categorie.Name, nom);
			// The link is rebuilt only on creation, when it is empty, or on a rename; otherwise a
			// link edited on PrestaShop is kept. This must follow Pose(Name) so Modifie sees the
			// rename.
			if (creation || categorie.LinkRewrite.GetValue(Langue) == "" || Modifie(categorie.Name))
				Pose(categorie.LinkRewrite, LienReecrit(nom));
			// An empty Polaris description leaves the PrestaShop one untouched.
			if (ligne.Texte("description") != "")
				Pose(categorie.Description, ligne.Texte("description"));
			Pose(categorie.ParentCategoryID, parent);
			// Depth is relative to the site's root; for example, root depth 2 puts a family at 4.
			categorie.LevelDepth.Value = _WebService.RootCategoryDepth + profondeur;
			// Re-enables a category that was withdrawn earlier.
			categorie.Active.Value = true;
			if (creation || Modifie(categorie.Name, categorie.LinkRewrite, categorie.Description, categorie.ParentCategoryID, categorie.LevelDepth, categorie.Active))
				categorie.Store();
			Mappage.Set(Ctx, ligne.No, categorie.ID);
		}

		protected override void Retire(Ligne ligne)
		{
			CatalogCategory categorie = new CatalogCategory(_WebService);
			// Withdrawal only disables it and keeps the mapping, so a category that comes back
			// gets the same one.
			if (categorie.Load(Mappage.Interne2Externe(Ctx, ligne.No)) && categorie.Active.Value)
			{
				categorie.Active.Value = false;
				categorie.Store();
			}
		}

		/// <summary>
		/// La catégorie PrestaShop de la catégorie Polaris : celle de la correspondance, sinon une catégorie de même
		/// nom sous le même parent qui n'est pas déjà celle d'une autre, sinon une nouvelle.
		/// </summary>
		private CatalogCategory Charge(long no, string nom, string parent)
		{
			CatalogCategory categorie = new CatalogCategory(_WebService);
			if (categorie.Load(Mappage.Interne2Externe(Ctx, no)))
				return categorie;
			Dictionary<string, string> enfants;
			// One read of children by name per parent per pass.
			if (!_EnfantsParParent.TryGetValue(parent, out enfants))
			{
				CatalogCategory lue = new CatalogCategory(_WebService);
				enfants = IndexParNom(lue, () => lue.Name.GetValue(Langue), new FilterRange("id_parent", parent));
				_EnfantsParParent.Add(parent, enfants);
			}
			string id;
			categorie = new CatalogCategory(_WebService);
			// A same-name category is reused only if no other Polaris category is mapped to it.
			if (enfants.TryGetValue(nom, out id) && Libre(id))
				categorie.Load(id);
			return categorie;
		}
	}
}
