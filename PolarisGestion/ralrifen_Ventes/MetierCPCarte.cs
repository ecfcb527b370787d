using System;
using RepGestionBase;
using RepMetier;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Une carte pré-payée (cpcarte) : sa valeur, ses dates de validité et son code barre (code).
	/// </summary>
	public class MetierCPCarte : MetierObjetSynchro
	{
		private TClassTable _CPCarte;
		private TClassTable _Code;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_CPCarte = new TClassTable(Parent, new TRefTable("cpcarte"), ContexteCMetier);
			return new TClassTable[] { _CPCarte };
		}

		/// <summary>
		/// La carte pré-payée de ce numéro, avec son code ; null si elle n'existe pas.
		/// </summary>
		public static MetierCPCarte LoadFromCPCarte(ContexteMetier ctx, long noCPCarte)
		{
			MetierCPCarte carte = new MetierCPCarte();
			carte.Load(ctx, new ChampWhere("cpcarte", "no_cpcarte = " + noCPCarte));
			if (carte.IsCreation())
				return null;
			// A carte with no no_code looks up no_code = 0. When no code row matches, _Code is the
			// new, empty line, so GetCodeCode always has a line to read.
			carte._Code = LigneExistante(ctx, carte._CPCarte, "code", "no_code = " + (Numero(carte._CPCarte, "no_code") ?? 0));
			return carte;
		}

		public long? GetCPCarteNoCPCarte()
		{
			return Numero(_CPCarte, "no_cpcarte");
		}

		public decimal GetCPCarteValeur()
		{
			return Nombre(_CPCarte, "valeur");
		}

		public DateTime? GetCPCarteDateDepart()
		{
			// A null date stays null here, unlike ModReg.Date_Dif, which uses DateTime.MinValue.
			return _CPCarte["date_depart"] == null ? (DateTime?)null : Convert.ToDateTime(_CPCarte["date_depart"]);
		}

		public DateTime? GetCPCarteDateValidite()
		{
			return _CPCarte["date_validite"] == null ? (DateTime?)null : Convert.ToDateTime(_CPCarte["date_validite"]);
		}

		/// <summary>Le code barre de la carte ; "" quand elle n'en a pas.</summary>
		public string GetCodeCode()
		{
			// On the empty line the column is null, which gives "".
			return (string)_Code["code"] ?? "";
		}
	}
}
