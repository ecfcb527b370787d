using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace ralrifen_GestionStock.Metier.Vente
{
	/// <summary>
	/// Une facture de vente. Les formats des documents de vente d'un pays portent un suffixe (GetPaysNomFacture), donné
	/// par le code ISO du pays et, au Canada, par la province (ses taxes).
	/// </summary>
	public class MetierFacture
	{
		/// <summary>Le suffixe des formats de chaque pays déjà lu (RetientPays), par numéro de pays.</summary>
		private static readonly Dictionary<long, string> _Suffixes = new Dictionary<long, string>();

		/// <summary>
		/// Les provinces et territoires du Canada (abréviation postale, nom français, sans accents ni séparateurs) et le
		/// suffixe de leurs taxes : TPS seule, TPS+TVP, TVH, TPS+TVQ.
		/// </summary>
		private static readonly Dictionary<string, string> _TaxesCanada = new Dictionary<string, string>
		{
			{ "AB", "_TPS" }, { "ALBERTA", "_TPS" },
			{ "NT", "_TPS" }, { "TERRITOIRESDUNORDOUEST", "_TPS" },
			{ "NU", "_TPS" }, { "NUNAVUT", "_TPS" },
			{ "YT", "_TPS" }, { "YUKON", "_TPS" },
			{ "BC", "_TPSTVP" }, { "COLOMBIEBRITANNIQUE", "_TPSTVP" },
			{ "MB", "_TPSTVP" }, { "MANITOBA", "_TPSTVP" },
			{ "SK", "_TPSTVP" }, { "SASKATCHEWAN", "_TPSTVP" },
			{ "ON", "_TVH" }, { "ONTARIO", "_TVH" },
			{ "NB", "_TVH" }, { "NOUVEAUBRUNSWICK", "_TVH" },
			{ "NS", "_TVH" }, { "NOUVELLEECOSSE", "_TVH" },
			{ "NL", "_TVH" }, { "TERRENEUVEETLABRADOR", "_TVH" },
			{ "PE", "_TVH" }, { "ILEDUPRINCEEDOUARD", "_TVH" },
			{ "QC", "_TPSTVQ" }, { "QUEBEC", "_TPSTVQ" }
		};

		/// <summary>
		/// Le suffixe des noms de formats (TICKET_CAISSE_DEFAUT…) pour le pays : "" pour la France et les pays sans format
		/// propre, _SUISSE, _BELGIQUE, _LUXEMBOURG, et au Canada celui des taxes de la province (_TPS, _TPSTVP, _TVH,
		/// _TPSTVQ ; une province non reconnue n'a que la TPS). Le pays doit avoir été lu avant, avec le magasin d'une
		/// journée de vente.
		/// </summary>
		public static string GetPaysNomFacture(long pays)
		{
			// Throws instead of returning "", so a country that was never read is not given French
			// formats.
			lock (_Suffixes)
			{
				string suffixe;
				if (!_Suffixes.TryGetValue(pays, out suffixe))
					throw new LException("Le pays {0} n'a pas été lu : le format de ses documents est inconnu", pays);
				return suffixe;
			}
		}

		/// <summary>
		/// Retient le suffixe des formats du pays, de son code ISO 3166-1 alpha-2 (pays.codeiso) et de sa province.
		/// </summary>
		internal static void RetientPays(long pays, string codeIso, string province)
		{
			string suffixe;
			// The code is trimmed and upper-cased, so " ca" matches CA. Null counts as an unknown
			// country and gets "".
			switch ((codeIso ?? "").Trim().ToUpperInvariant())
			{
				case "CH": suffixe = "_SUISSE"; break;
				case "BE": suffixe = "_BELGIQUE"; break;
				case "LU": suffixe = "_LUXEMBOURG"; break;
				case "CA":
					// The province is matched by abbreviation or by name reduced by Cle, e.g.
					// "Île-du-Prince-Édouard" gives ILEDUPRINCEEDOUARD, then _TVH. An empty or
					// unknown province gets _TPS.
					if (!_TaxesCanada.TryGetValue(Cle(province), out suffixe))
						suffixe = "_TPS";
					break;
				default: suffixe = ""; break;
			}
			// If a country is read again, the last reading wins.
			lock (_Suffixes)
				_Suffixes[pays] = suffixe;
		}

		/// <summary>
		/// Le nom en majuscules, sans accents ni rien d'autre que des lettres.
		/// </summary>
		private static string Cle(string nom)
		{
			// FormD splits an accented letter into its base letter and a non-spacing mark. The
			// filter drops the mark, along with hyphens, spaces and digits.
			string decompose = (nom ?? "").Normalize(NormalizationForm.FormD);
			return new string(decompose.Where(c => char.IsLetter(c) && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToUpperInvariant();
		}
	}
}
