using System;
using LoadResources;
using norroZo.Utilitaire;
using RepGestionBase;
using sydaZo.PrestaShop.Objects;
using TemplateObjet.SQL.WhereFunctions;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Les fournisseurs PrestaShop du pont : sous le fournisseur « Polaris », les références fournisseur
	/// (product_suppliers) des produits exportés sont les codes Polaris des articles ; sous « Polaris récupération »,
	/// celles des produits repris d'un autre système. Leurs numéros sont gardés dans la catégorie « fournisseurs »
	/// (1 : Polaris, 2 : récupération).
	/// </summary>
	public class ESupplier
	{
		private const string NomMappage = "fournisseurs";

		private readonly PrestaShopWebService _WebService;

		public ESupplier(PrestaShopWebService webService)
		{
			_WebService = webService;
		}

		/// <summary>
		/// Le numéro PrestaShop du fournisseur du pont de ce genre (1 : Polaris, 2 : récupération), créé s'il
		/// n'existe pas ; un fournisseur de même nom déjà sur PrestaShop est repris.
		/// </summary>
		public string AssureExistsOnPrestashopFor(int kind)
		{
			string nom;
			switch (kind)
			{
				case 1:
					nom = LoadPack.Translate("Polaris");
					break;
				case 2:
					nom = LoadPack.Translate("Polaris récupération");
					break;
				default:
					throw new ArgumentOutOfRangeException("kind", kind, "Fournisseur du pont PrestaShop inconnu (1 : Polaris, 2 : récupération)");
			}

			ContexteMetier ctx = _WebService._Ctx;
			MegaMappageCategory mappage = _WebService.Mappage.GetCategory(ctx, NomMappage);
			Supplier fournisseur = new Supplier(_WebService);
			string id = mappage.Interne2Externe(ctx, kind);
			// A number kept in the mapping is used only if that supplier still loads. Otherwise
			// the supplier is looked up by name, or created.
			if (!string.IsNullOrEmpty(id) && fournisseur.Load(id))
				return id;

			id = null;
			fournisseur.ForEach(delegate
			{
				// When several suppliers share the name, the first one returned is kept.
				if (id == null)
					id = fournisseur.ID;
			}, new FilterRange("name", nom));
			if (id == null)
			{
				fournisseur = new Supplier(_WebService);
				fournisseur.Name.Value = nom;
				fournisseur.Active.Value = true;
				fournisseur.Store();
				id = fournisseur.ID;
				ctx.Logs.Info("Fournisseur PrestaShop « {0} » créé (n°{1})", nom, id);
			}
			// Saved so that the next call loads the supplier directly instead of searching by
			// name.
			mappage.Set(ctx, kind, id);
			return id;
		}
	}
}
