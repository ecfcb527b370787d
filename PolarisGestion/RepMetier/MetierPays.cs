using System;
using RepGestionBase;
using TemplateObjet.API;

namespace RepMetier
{
	/// <summary>
	/// Un pays (pays).
	/// </summary>
	public class MetierPays : CMetier
	{
		private TClassTable _Pays;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Pays = new TClassTable(Parent, new TRefTable("pays"), ContexteCMetier);
			return new TClassTable[] { _Pays };
		}

		/// <summary>
		/// Le pays de ce numéro ; null si le numéro n'en est pas un ou si le pays n'existe pas.
		/// </summary>
		public static MetierPays LoadFromPays(ContexteMetier ctx, string noPays)
		{
			long no;
			// TryParse rejects null, empty and non-numeric text; only the parsed number reaches
			// the SQL.
			if (!long.TryParse(noPays, out no))
				return null;
			MetierPays pays = new MetierPays();
			pays.Load(ctx, new ChampWhere("pays", "no_pays = " + no));
			// An unknown country gives null, not an object to be created.
			return pays.IsCreation() ? null : pays;
		}

		public long GetNoPays()
		{
			// Convert.ToInt64 of null gives 0; LoadFromPays only returns loaded countries.
			return Convert.ToInt64(_Pays["no_pays"]);
		}

		/// <summary>
		/// Formats des numéros de portable du pays (voir FormatString.IsPhone) ; "" quand il n'y en a pas.
		/// </summary>
		public string GetPaysFormatTelMobile()
		{
			return (string)_Pays["format_tel_mobile"] ?? "";
		}

		public string GetPaysPays()
		{
			return (string)_Pays["pays"] ?? "";
		}

		public string GetPaysProvince()
		{
			return (string)_Pays["province"] ?? "";
		}

		/// <summary>
		/// Code ISO 3166-1 alpha-2 du pays (pays.iso_3166a2), tel qu'il est enregistré ; "" quand il n'est pas renseigné.
		/// </summary>
		public string GetPaysCodeISO3166a2()
		{
			return (string)_Pays["iso_3166a2"] ?? "";
		}

		/// <summary>
		/// Le numéro est un numéro de portable du pays (il suit un des formats de portable du pays).
		/// </summary>
		public bool EstUnPortable(ContexteMetier ctx, string tel)
		{
			return FormatString.IsPhone(tel, ctx.UserParams, GetNoPays(), true);
		}

		/// <summary>
		/// Le premier des deux numéros qui est un portable du pays ; sans portable, le premier numéro renseigné ; "" s'il
		/// n'y en a pas.
		/// </summary>
		public string ObtenirNumeroPortableDePreferenceParmi(ContexteMetier ctx, string tel1, string tel2)
		{
			// tel1 wins when both are mobiles; a landline tel1 and a mobile tel2 give tel2.
			if (EstUnPortable(ctx, tel1))
				return tel1;
			if (EstUnPortable(ctx, tel2))
				return tel2;
			// Neither is a mobile: the first of the two that is not empty.
			return FormatString.PremiereChaineNonVide(tel1, tel2);
		}
	}
}
