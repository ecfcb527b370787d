using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace sydaZo.PrestaShop
{
	/// <summary>
	/// Configuration d'un site PrestaShop : sa ligne de si_site, ses réglages XML (si_site.params) et ce qui s'en
	/// déduit dans la base (magasin de référence et son pays, magasins dont le stock est publié, sous-familles des
	/// lignes de vente, type de carte). Lue une fois à la construction.
	/// </summary>
	public partial class PrestaShopWebSiteConfiguration
	{
		/// <summary>
		/// Les options de PrestaShopSyncOptions sous le nom que leur donne la tâche planifiée.
		/// </summary>
		public static class Option
		{
			public const PrestaShopSyncOptions EcartTotalHT = PrestaShopSyncOptions.EcartTotalHT;
		}

		/// <summary>
		/// Sous-famille (rayon / famille / sous-famille) qui reçoit des lignes de vente sans article.
		/// </summary>
		public class RFS
		{
			/// <summary>no_sous_famille ; 0 si le code paramétré n'est pas trouvé.</summary>
			public readonly long No;

			internal RFS(long no)
			{
				No = no;
			}
		}

		public readonly long NoSite;
		public PrestaShopXmlConfig _SpecificConfig;

		/// <summary>Magasin de référence du site (si_site.no_magasin) : prix, ventes, clients ; 0 si le site n'en a pas.</summary>
		public readonly long NoMagasinRef;
		/// <summary>Code du magasin de référence (magasin.code_magasin) ; 0 s'il n'est pas numérique.</summary>
		public readonly int CodeMagasinRef;
		/// <summary>Pays du magasin de référence (taxes).</summary>
		public readonly long NoPaysMagRef;
		/// <summary>Code ISO du pays du magasin de référence.</summary>
		public readonly string PaysMagRefISOCode = "";
		/// <summary>Magasins dont le stock est publié sur le site (si_magasin publiés) ; à défaut, le magasin de référence.</summary>
		public readonly IEnumerable<long> NosMagasinStock;
		/// <summary>Type des cartes créées aux clients du site.</summary>
		public readonly long NoTypeCarte;

		public readonly RFS RFS_Divers;
		public readonly RFS RFS_FraisDePort;
		public readonly RFS RFS_Emballage;

		/// <summary>Fournisseurs PrestaShop du pont (références Polaris, puis récupération), posés par le pont à sa connexion.</summary>
		internal string _PrestaShopSupplierID;
		internal string _PrestaShopRecuperationSupplierID;

		private readonly Dictionary<long, bool> _ReglementsValides = new Dictionary<long, bool>();

		public PrestaShopWebSiteConfiguration(ContexteMetier ctx, long noSite)
		{
			NoSite = noSite;
			string parametres = null;
			long noMagasin = 0;
			bool trouve = false;
			ctx.SQLReader("SELECT params, no_magasin FROM si_site WHERE no_si_site = " + noSite, r =>
			{
				// This flag separates a missing site row from a row with empty params. Each case
				// has its own message.
				trouve = true;
				parametres = r.DataReader.GetString(0);
				noMagasin = r.DataReader.GetInt64(1);
			});
			if (!trouve)
				throw new LException("Le site PrestaShop {0} n'existe pas", noSite);
			if (string.IsNullOrEmpty(parametres))
				throw new LException("Le site PrestaShop {0} n'est pas configuré", noSite);
			_SpecificConfig = PrestaShopXmlConfig.LoadFromXMLWithError(parametres);
			// The address is normalised once, at load, so every reader sees it ending with /api/.
			_SpecificConfig.URL = AdresseWebService(_SpecificConfig.URL);

			NoMagasinRef = noMagasin;
			if (NoMagasinRef != 0)
			{
				string code = null;
				long noPays = 0;
				string iso = null;
				ctx.SQLReader(string.Format("SELECT m.code_magasin, m.no_pays, p.codeiso FROM magasin AS m LEFT JOIN pays AS p ON (p.no_pays = m.no_pays) WHERE m.no_magasin = {0}", NoMagasinRef), r =>
				{
					code = r.DataReader.GetString(0);
					noPays = r.DataReader.GetInt64(1);
					iso = r.DataReader.GetString(2);
				});
				int codeMagasin;
				// A code that is missing or not numeric leaves CodeMagasinRef at 0. For example, "
				// 12 " gives 12 after Trim.
				if (code != null && int.TryParse(code.Trim(), out codeMagasin))
					CodeMagasinRef = codeMagasin;
				NoPaysMagRef = noPays;
				// This is never null, even when the store has no country.
				PaysMagRefISOCode = iso ?? "";
			}

			List<long> magasins = new List<long>();
			ctx.SQLReader(string.Format("SELECT sim.no_magasin FROM si_magasin AS sim LEFT JOIN magasin AS m ON (m.no_magasin = sim.no_magasin) WHERE sim.no_si_site = {0} AND sim.no_magasin IS NOT NULL AND sim.published > 0 AND sim.quarantaine = 0 AND m.quarantaine = 0 ORDER BY sim.no_magasin", NoSite), r =>
			{
				long no = r.DataReader.GetInt64(0);
				// Duplicate stores are skipped so each store is published once. The ORDER BY keeps
				// the list in a stable order.
				if (!magasins.Contains(no))
					magasins.Add(no);
			});
			// The reference store is used only when no published store is found. If there is
			// neither, the list stays empty.
			if (magasins.Count == 0 && NoMagasinRef != 0)
				magasins.Add(NoMagasinRef);
			// Callers get a read-only view and cannot change the store list after construction.
			NosMagasinStock = magasins.AsReadOnly();

			NoTypeCarte = _SpecificConfig.NoTypeCarte;
			// A configured card type takes priority. Otherwise the lowest-numbered active card
			// type of the reference store is used, or 0 if there is none.
			if (NoTypeCarte == 0 && NoMagasinRef != 0)
				NoTypeCarte = ctx.SqlQueryScalar(string.Format("SELECT cm.no_typecarte FROM cartemagasin AS cm LEFT JOIN typecarte AS t ON (t.no_typecarte = cm.no_typecarte) WHERE cm.no_magasin = {0} AND cm.quarantaine = 0 AND t.quarantaine = 0 ORDER BY cm.no_typecarte LIMIT 1", NoMagasinRef), 0L);

			RFS_Divers = ChercheRFS(ctx, _SpecificConfig.CodeRFSDivers);
			RFS_FraisDePort = ChercheRFS(ctx, _SpecificConfig.CodeRFSFraisDePort);
			RFS_Emballage = ChercheRFS(ctx, _SpecificConfig.CodeRFSEmballage);
		}

		/// <summary>
		/// L'adresse du web service de la boutique : celle paramétrée, terminée par /api/ (ajouté s'il manque).
		/// </summary>
		private static string AdresseWebService(string url)
		{
			url = (url ?? "").Trim();
			// An empty address stays empty, not "api/", so Init can still report that the address
			// is missing.
			if (url == "")
				return url;
			if (url.EndsWith("/api/"))
				return url;
			if (url.EndsWith("/api"))
				return url + "/";
			// Examples: "x/shop" and "x/shop/" both give "x/shop/api/", and "x/api" gives
			// "x/api/".
			return url + (url.EndsWith("/") ? "" : "/") + "api/";
		}

		/// <summary>
		/// La sous-famille de ce code RFS (No à 0 si le code est vide ou inconnu, avec un avertissement s'il est inconnu).
		/// </summary>
		private RFS ChercheRFS(ContexteMetier ctx, string code)
		{
			if (string.IsNullOrEmpty(code))
				return new RFS(0);
			long no = ctx.SqlQueryScalar(string.Format("SELECT no_sous_famille FROM sous_famille WHERE code_rfs = '{0}' AND quarantaine = 0 ORDER BY no_sous_famille LIMIT 1", FormatString.SqlEscape(code)), 0L);
			// An unknown code is only logged. The RFS keeps 0 and construction continues.
			if (no == 0)
				ctx.Logs.Warning("Site PrestaShop {0} : la sous-famille de code RFS « {1} » est introuvable", NoSite, code);
			return new RFS(no);
		}

		public PrestaShopXmlConfig Config
		{
			get { return _SpecificConfig; }
		}

		/// <summary>
		/// Le numéro du site tel qu'il s'écrit dans les libellés et les étiquettes des ventes importées.
		/// </summary>
		public string CodedNoSite
		{
			get { return NoSite.ToString(); }
		}

		/// <summary>Le seul code de caisse d'une vente importée.</summary>
		public int CodeCaisse
		{
			get { return _SpecificConfig.CodeCaisse; }
		}

		public long NoVendeur
		{
			get { return _SpecificConfig.NoVendeur; }
		}

		/// <summary>Fournisseur PrestaShop dont les références fournisseur sont les codes Polaris.</summary>
		public string PrestaShopSupplierID
		{
			get { return _PrestaShopSupplierID; }
		}

		/// <summary>Fournisseur PrestaShop des produits repris (récupération).</summary>
		public string PrestaShopRecuperationSupplierID
		{
			get { return _PrestaShopRecuperationSupplierID; }
		}

		/// <summary>
		/// Le mode de règlement Polaris d'un règlement PrestaShop (nom du mode de paiement, ou voucher, remise_caisse),
		/// s'il est paramétré et existe dans la base ; sinon, avec substitution, le mode RG de substitution (exception
		/// s'il n'y en a pas), sans substitution 0. Un ajustement (écart entre la vente et ses règlements) prend d'abord
		/// le mode paramétré sous le nom « ajustement ».
		/// </summary>
		public long GetNoReglementFor(ContexteMetier ctx, string nomReglement, bool substitution = false, bool ajustement = false)
		{
			long no = 0;
			// An adjustment tries the "ajustement" mode first. It falls back to the payment's own
			// name when that mode is unset or not valid.
			if (ajustement)
				no = ReglementValide(ctx, _SpecificConfig.NoReglementParametre("ajustement"));
			if (no == 0)
				no = ReglementValide(ctx, _SpecificConfig.NoReglementParametre(nomReglement));
			// Without substitution, 0 goes back to the caller. With substitution, an unmapped
			// payment must get the RG mode or fail.
			if (no != 0 || !substitution)
				return no;

			no = ReglementValide(ctx, _SpecificConfig.NoReglementSubstitution);
			if (no == 0)
				throw new LException("Site PrestaShop {0} : le règlement « {1} » n'a pas de mode de règlement Polaris, et aucun mode de substitution (RG) n'est paramétré", NoSite, nomReglement);
			ctx.Logs.Debug("Règlement PrestaShop « {0} » reçu dans le mode RG n°{1}", nomReglement, no);
			return no;
		}

		/// <summary>
		/// Le mode de règlement s'il existe dans la base et n'est pas supprimé, sinon 0.
		/// </summary>
		private long ReglementValide(ContexteMetier ctx, long noReglement)
		{
			if (noReglement == 0)
				return 0;
			bool valide;
			// The lock keeps concurrent lookups from corrupting the dictionary or adding the same
			// key twice, which Add would reject with an exception.
			lock (_ReglementsValides)
				if (!_ReglementsValides.TryGetValue(noReglement, out valide))
				{
					valide = ctx.SqlQueryScalar(string.Format("SELECT COUNT(*) FROM reglement WHERE no_reglement = {0} AND quarantaine = 0", noReglement), 0L) > 0;
					// Invalid results are cached too, so each mode is queried at most once per
					// configuration instance.
					_ReglementsValides.Add(noReglement, valide);
				}
			return valide ? noReglement : 0;
		}
	}
}
