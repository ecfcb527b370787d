using System.Collections.Generic;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Base des exportateurs des valeurs d'une caractéristique (EInfosEtendues) : chaque ligne Polaris devient une
	/// valeur (product_feature_values) de la caractéristique, qui suit son libellé ; une valeur de même libellé
	/// est reprise.
	/// </summary>
	public abstract class EInfosEtenduesValeurs : PrestaShopExporter
	{
		private readonly long _Caracteristique;
		/// <summary>Les valeurs PrestaShop de la caractéristique par libellé, lues une fois par passage.</summary>
		private Dictionary<string, string> _ValeursParNom;

		protected EInfosEtenduesValeurs(PrestaShopWebService webService, long caracteristique, string nom, string libelle)
			: base(webService, nom, nom, libelle)
		{
			_Caracteristique = caracteristique;
		}

		protected override void Prepare()
		{
			// Emptied each pass; it is read again only when a lookup is needed.
			_ValeursParNom = null;
		}

		protected override void Exporte(Ligne ligne)
		{
			string nom = NomPropre(ligne.Texte("libelle"));
			string caracteristique = IdDe(_WebService.InformationsEtendues, _Caracteristique);
			// Skipped without a log when the label is blank or the feature is not exported yet.
			if (nom == "" || caracteristique == null)
				return;
			ProductFeatureValue valeur = new ProductFeatureValue(_WebService);
			// A mapped value is searched again if it belongs to another feature.
			if (!valeur.Load(Mappage.Interne2Externe(Ctx, ligne.No)) || valeur.FeatureID.Value != caracteristique)
			{
				if (_ValeursParNom == null)
				{
					ProductFeatureValue lue = new ProductFeatureValue(_WebService);
					_ValeursParNom = IndexParNom(lue, () => lue.Value.GetValue(Langue), new FilterRange("id_feature", caracteristique));
				}
				string id;
				valeur = new ProductFeatureValue(_WebService);
				// A same-label value is reused only if no other Polaris row is mapped to it.
				if (_ValeursParNom.TryGetValue(nom, out id) && Libre(id))
					valeur.Load(id);
			}
			bool creation = valeur.ID == null;
			Pose(valeur.FeatureID, caracteristique);
			Pose(valeur.Value, nom);
			if (creation || Modifie(valeur.FeatureID, valeur.Value))
				valeur.Store();
			Mappage.Set(Ctx, ligne.No, valeur.ID);
		}
	}
}
