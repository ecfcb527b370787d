using System.Collections.Generic;
using norroZo.Utilitaire;
using RepGestionBase;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Attributs des déclinaisons (product_options) et leurs valeurs (product_option_values), que partagent les
	/// exportateurs des tailles et des niveaux : un attribut par sorte (taille, niveau 1 à 4, niveaux jumelés),
	/// gardé dans la catégorie « options », et une valeur par libellé dans chaque attribut.
	/// </summary>
	public class EProductOption
	{
		private const string NomMappage = "options";

		private readonly PrestaShopWebService _WebService;
		/// <summary>Attributs déjà vérifiés sur PrestaShop, par sorte.</summary>
		private readonly Dictionary<long, string> _Attributs = new Dictionary<long, string>();
		/// <summary>Valeurs de chaque attribut par libellé (sans casse), lues une fois.</summary>
		private readonly Dictionary<string, Dictionary<string, string>> _Valeurs = new Dictionary<string, Dictionary<string, string>>();

		public EProductOption(PrestaShopWebService webService)
		{
			_WebService = webService;
		}

		private int Langue
		{
			// A LangID of 0 or less falls back to language 1.
			get { return _WebService.Configuration.Config.LangID > 0 ? _WebService.Configuration.Config.LangID : 1; }
		}

		/// <summary>
		/// Le numéro PrestaShop de l'attribut de cette sorte, créé sous ce nom s'il n'existe pas ; un attribut de même
		/// nom déjà sur PrestaShop est repris.
		/// </summary>
		internal string Attribut(long sorte, string nom)
		{
			string id;
			if (_Attributs.TryGetValue(sorte, out id))
				return id;
			ContexteMetier ctx = _WebService._Ctx;
			MegaMappageCategory mappage = _WebService.Mappage.GetCategory(ctx, NomMappage);
			ProductOption attribut = new ProductOption(_WebService);
			// When the mapping is missing or points to a deleted attribute, the first attribute
			// with the same name is reused. The name is compared trimmed and case-insensitive, and
			// a new attribute is created only if none matches.
			if (!attribut.Load(mappage.Interne2Externe(ctx, sorte)))
			{
				string trouve = null;
				attribut.ForEach(delegate
				{
					if (trouve == null && string.Equals(attribut.Name.GetValue(Langue).Trim(), nom, System.StringComparison.OrdinalIgnoreCase))
						trouve = attribut.ID;
				});
				// ForEach reused the instance as a cursor, so it holds the last row read. A fresh
				// one is loaded or created instead.
				attribut = new ProductOption(_WebService);
				if (trouve != null)
					attribut.Load(trouve);
				else
				{
					attribut.Name.SetValue(Langue, nom);
					attribut.PublicName.SetValue(Langue, nom);
					attribut.Store();
				}
				mappage.Set(ctx, sorte, attribut.ID);
			}
			// Cached per sort for the life of this object, so a different name passed later for
			// the same sort is ignored.
			_Attributs[sorte] = attribut.ID;
			return attribut.ID;
		}

		/// <summary>
		/// Le numéro PrestaShop de la valeur de l'attribut qui a ce libellé, créée si l'attribut ne l'a pas.
		/// </summary>
		internal string Valeur(string attribut, string libelle)
		{
			Dictionary<string, string> valeurs;
			if (!_Valeurs.TryGetValue(attribut, out valeurs))
			{
				// Case-insensitive, so "bleu" reuses "Bleu". When PrestaShop has duplicate names,
				// the first one read is kept.
				valeurs = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
				ProductOptionValue lue = new ProductOptionValue(_WebService);
				lue.ForEach(delegate
				{
					string nom = lue.Name.GetValue(Langue).Trim();
					if (nom != "" && !valeurs.ContainsKey(nom))
						valeurs.Add(nom, lue.ID);
				}, new FilterRange("id_attribute_group", attribut));
				_Valeurs.Add(attribut, valeurs);
			}
			string id;
			if (!valeurs.TryGetValue(libelle, out id))
			{
				ProductOptionValue valeur = new ProductOptionValue(_WebService);
				valeur.OptionID.Value = attribut;
				valeur.Name.SetValue(Langue, libelle);
				valeur.Store();
				id = valeur.ID;
				// Added to the cache so that later rows in the same pass do not create it again.
				valeurs.Add(libelle, id);
			}
			return id;
		}
	}
}
