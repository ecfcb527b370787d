using System;
using RepGestionBase;

namespace RepMetier
{
	/// <summary>
	/// Un magasin (magasin).
	/// </summary>
	public class MetierMagasin : CMetier
	{
		/// <summary>
		/// Drapeaux de type d'un magasin ; le site les lit aussi dans si_critmod.flags.
		/// </summary>
		[Flags]
		public enum TypeMagasins
		{
			/// <summary>Stock illimité : l'article est annoncé toujours disponible.</summary>
			StockInfini = 1
		}

		private TClassTable _Magasin;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Magasin = new TClassTable(Parent, new TRefTable("magasin"), ContexteCMetier);
			return new TClassTable[] { _Magasin };
		}

		/// <summary>
		/// Le magasin de ce numéro ; null si le numéro n'en est pas un ou si le magasin n'existe pas.
		/// </summary>
		public static MetierMagasin LoadFromMagasin(ContexteMetier ctx, string noMagasin)
		{
			long no;
			// TryParse rejects null, empty and non-numeric text but accepts surrounding blanks ("
			// 12 " gives 12); only the parsed number reaches the SQL.
			if (!long.TryParse(noMagasin, out no))
				return null;
			MetierMagasin magasin = new MetierMagasin();
			magasin.Load(ctx, new ChampWhere("magasin", "no_magasin = " + no));
			// An unknown shop gives null, not an object to be created.
			return magasin.IsCreation() ? null : magasin;
		}

		/// <summary>Pays du magasin ; 0 s'il n'en a pas.</summary>
		public int GetMagasinNoPays()
		{
			// Convert.ToInt32 throws OverflowException for a number outside the int range.
			return _Magasin["no_pays"] == null ? 0 : Convert.ToInt32(_Magasin["no_pays"]);
		}

		public string GetMagasinNom()
		{
			return Texte("nom");
		}

		public string GetMagasinAdresse1()
		{
			return Texte("adresse1");
		}

		public string GetMagasinAdresse2()
		{
			return Texte("adresse2");
		}

		public string GetMagasinAdresse3()
		{
			return Texte("adresse3");
		}

		public string GetMagasinCodePostal()
		{
			return Texte("code_postal");
		}

		public string GetMagasinVille()
		{
			return Texte("ville");
		}

		public string GetMagasinTel1()
		{
			return Texte("tel1");
		}

		public string GetMagasinTel2()
		{
			return Texte("tel2");
		}

		public string GetMagasinTel3()
		{
			return Texte("tel3");
		}

		public string GetMagasinMail1()
		{
			return Texte("mail1");
		}

		/// <summary>
		/// Le texte de la colonne ; "" quand il n'est pas renseigné.
		/// </summary>
		private string Texte(string colonne)
		{
			// A NULL column reads as null, given here as "".
			return (string)_Magasin[colonne] ?? "";
		}
	}
}
