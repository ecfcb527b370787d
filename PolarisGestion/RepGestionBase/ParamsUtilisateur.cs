using System.ComponentModel;
using System.Globalization;
using RepCommon;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
	/// <summary>
	/// Les paramètres que lit un traitement, là où ils sont enregistrés : ceux des pays sont dans leur ligne (pays) ; les
	/// paramètres utilisateur (params_utilisateur) sont ceux du profil du contexte, sinon ceux de l'installation, sinon,
	/// dans un contexte du service, la valeur par défaut du paramètre déclaré par un plug-in (ReplicationDaemon.Params).
	/// </summary>
	public class ParamsUtilisateur : IParamsValues
	{
		private readonly ContexteMetier _Contexte;

		internal ParamsUtilisateur(ContexteMetier contexte)
		{
			_Contexte = contexte;
		}

		/// <summary>
		/// Formats des numéros de portable du pays (pays.format_tel_mobile) ; "" quand le pays n'en a pas.
		/// </summary>
		public string GetFormatTelMobile(long noPays)
		{
			// The number is concatenated as an integer, so no quoting is needed. "" is also
			// returned when no pays row matches.
			return _Contexte.SqlQueryScalar("SELECT format_tel_mobile FROM pays WHERE no_pays = " + noPays, "");
		}

		/// <summary>
		/// Le magasin du profil du contexte (profil.no_magasin) ; "" sans profil ou sans magasin.
		/// </summary>
		public string No_Magasin
		{
			get
			{
				long profil;
				// Only a profile that parses as a number goes into the query; null or other text
				// gives "".
				if (!long.TryParse(_Contexte.NoProfil, out profil))
					return "";
				return _Contexte.SqlQueryScalar("SELECT no_magasin FROM profil WHERE no_profil = " + profil, "");
			}
		}

		public string GetString(string cle)
		{
			return Valeur(cle) ?? "";
		}

		public object GetValue(string cle)
		{
			string valeur = Valeur(cle);
			int entier;
			// An integer text comes back as an int, any other text as it is, and null when the key
			// is neither stored nor declared.
			if (valeur != null && int.TryParse(valeur, NumberStyles.Integer, CultureInfo.InvariantCulture, out entier))
				return entier;
			return valeur;
		}

		public int GetInt32(string cle)
		{
			int entier;
			// 0 when missing or not an integer: "12.5" gives 0.
			return int.TryParse(GetString(cle), NumberStyles.Integer, CultureInfo.InvariantCulture, out entier) ? entier : 0;
		}

		/// <summary>
		/// Le paramètre est vrai : un entier non nul ou « true » ; faux sinon, et quand il n'est ni enregistré ni déclaré.
		/// </summary>
		public bool GetBool(string cle)
		{
			string valeur = GetString(cle).Trim();
			int entier;
			bool vrai;
			// "2" is true and "0" false; "True" or "true" is true, while "yes" or "" is false.
			if (int.TryParse(valeur, NumberStyles.Integer, CultureInfo.InvariantCulture, out entier))
				return entier != 0;
			return bool.TryParse(valeur, out vrai) && vrai;
		}

		private ComportementLocal _LocalComportement;

		/// <summary>
		/// Le comportement du poste (options de la vente), lu dans ces paramètres.
		/// </summary>
		public ComportementLocal LocalComportement
		{
			get
			{
				if (_LocalComportement == null)
					_LocalComportement = new ComportementLocal(this);
				return _LocalComportement;
			}
		}

		/// <summary>
		/// Le texte enregistré pour la clé : celui du profil du contexte s'il en a un, sinon celui de l'installation
		/// (no_profil NULL) ; sans l'un ni l'autre, la valeur par défaut du paramètre déclaré sous cette clé, en texte
		/// (booléen, entier, texte) ; null s'il n'y en a pas.
		/// </summary>
		private string Valeur(string cle)
		{
			long profil;
			// With NoProfil "7", the rows of profile 7 and of the installation are both
			// candidates. ORDER BY no_profil IS NULL puts the profile's row (false) before the
			// installation's (true), and LIMIT 1 keeps it.
			string profils = long.TryParse(_Contexte.NoProfil, out profil) ? "(no_profil = " + profil + " OR no_profil IS NULL)" : "no_profil IS NULL";
			// A row whose valeur is NULL reads like a missing one and falls through to the
			// declared default.
			return _Contexte.SqlQueryScalar<string>(string.Format("SELECT valeur FROM params_utilisateur WHERE quarantaine = 0 AND cle = '{0}' AND {1} ORDER BY no_profil IS NULL LIMIT 1",
				StringSQL.AddSlash(cle), profils), null) ?? Defaut(cle);
		}

		/// <summary>
		/// La valeur par défaut, en texte invariant, du paramètre déclaré sous la clé dans les paramètres du service ;
		/// null hors d'un contexte du service ou quand aucun plug-in ne le déclare.
		/// </summary>
		private string Defaut(string cle)
		{
			ContexteReplicateur service = _Contexte as ContexteReplicateur;
			Param param = service != null ? service.Daemon.Params.GetParam(cle) : null;
			// The invariant text of a bool default is "True" or "False", which GetBool reads back.
			return param != null ? TypeDescriptor.GetConverter(param.Defaut).ConvertToInvariantString(param.Defaut) : null;
		}
	}
}
