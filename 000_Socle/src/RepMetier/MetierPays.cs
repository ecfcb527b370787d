using System;
using RepGestionBase;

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
			if (!long.TryParse(noPays, out no))
				return null;
			MetierPays pays = new MetierPays();
			pays.Load(ctx, new ChampWhere("pays", "no_pays = " + no));
			return pays.IsCreation() ? null : pays;
		}

		public long GetNoPays()
		{
			return Convert.ToInt64(_Pays["no_pays"]);
		}

		/// <summary>
		/// Formats des numéros de portable du pays (voir FormatString.IsPhone) ; "" quand il n'y en a pas.
		/// </summary>
		public string GetPaysFormatTelMobile()
		{
			return (string)_Pays["format_tel_mobile"] ?? "";
		}
	}
}
