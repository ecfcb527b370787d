using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using norroZo.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using sydaZo.PrestaShop.Objects;
using sydaZo.PrestaShop.Types;
using TemplateObjet.API;
using TemplateObjet.SQL;

namespace sydaZo.PrestaShop.Exporters
{
	/// <summary>
	/// Base des exportateurs du pont : envoie à PrestaShop les lignes Polaris modifiées depuis le dernier passage.
	/// La requête de l'exportateur rend une ligne par objet Polaris, avec les colonnes no (son numéro), tl (sa
	/// dernière modification, celle des tables liées comprise) et retire (1 : en quarantaine ou dépublié), puis les
	/// siennes. Le point de reprise (item 1 : le plus grand tl envoyé, item 2 : le dernier numéro) est gardé dans la
	/// catégorie « {reprise}_syncinfo » de la table de correspondance du site, que PlanResyncAll et MarkForResyncAll
	/// vident ; le numéro PrestaShop de chaque objet envoyé l'est dans la catégorie « {mappage} », pour qu'un passage
	/// suivant modifie la ressource au lieu d'en créer une autre.
	/// </summary>
	public abstract class PrestaShopExporter : IPrestaShopExporter
	{
		/// <summary>Lignes lues à la fois dans la base.</summary>
		private const int TaillePage = 200;
		/// <summary>Point de reprise d'un exportateur qui n'a encore rien envoyé.</summary>
		private const string DebutReprise = "2000-01-01";

		protected readonly PrestaShopWebService _WebService;
		private readonly string _NomMappage;
		private readonly string _NomReprise;
		private readonly string _Libelle;

		/// <summary>
		/// Une ligne de la requête de l'exportateur, lue en entier avant d'être envoyée (l'envoi lit d'autres
		/// tables sur la même connexion).
		/// </summary>
		protected class Ligne
		{
			/// <summary>
			/// Case-insensitive, so Texte("libelle") finds the column whatever case the reader
			/// reports for its name.
			/// </summary>
			private readonly Dictionary<string, object> _Valeurs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			internal Ligne(DataVega lecteur)
			{
				// Every column is copied now because the line is used after the reader is done,
				// while Exporte runs other queries.
				for (int i = 0; i < lecteur.FieldCount; ++i)
					_Valeurs[lecteur.GetName(i)] = lecteur.IsDBNull(i) ? null : lecteur.GetValue(i);
			}

			public long No
			{
				get { return Long("no"); }
			}

			/// <summary>L'objet est en quarantaine ou dépublié.</summary>
			public bool ARetirer
			{
				get { return Long("retire") != 0; }
			}

			/// <summary>Sa dernière modification, telle que le point de reprise la garde.</summary>
			public string Reprise
			{
				get { return Texte("reprise"); }
			}

			/// <summary>Le texte de la colonne, sans espaces autour ; vide si elle est NULL.</summary>
			public string Texte(string colonne)
			{
				// A column absent from the request throws KeyNotFoundException. A NULL column
				// gives an empty text.
				object valeur = _Valeurs[colonne];
				return valeur == null ? "" : Convert.ToString(valeur, CultureInfo.InvariantCulture).Trim();
			}

			/// <summary>Le nombre de la colonne ; 0 si elle est NULL.</summary>
			public long Long(string colonne)
			{
				object valeur = _Valeurs[colonne];
				// Convert.ToInt64 also accepts booleans, so a boolean retire column gives 1 or 0.
				return valeur == null ? 0 : Convert.ToInt64(valeur, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Exportateur dont les numéros PrestaShop sont gardés dans la catégorie nomMappage et le point de reprise
		/// dans nomReprise_syncinfo ; libelle nomme ce qu'il exporte dans le journal.
		/// </summary>
		protected PrestaShopExporter(PrestaShopWebService webService, string nomMappage, string nomReprise, string libelle)
		{
			_WebService = webService;
			_NomMappage = nomMappage;
			_NomReprise = nomReprise + "_syncinfo";
			_Libelle = libelle;
		}

		protected ContexteMetier Ctx
		{
			get { return _WebService._Ctx; }
		}

		protected PrestaShopXmlConfig Config
		{
			get { return _WebService.Configuration._SpecificConfig; }
		}

		/// <summary>Langue PrestaShop des textes envoyés.</summary>
		protected int Langue
		{
			// A language id of 0 or less in the configuration falls back to language 1.
			get { return Config.LangID > 0 ? Config.LangID : 1; }
		}

		protected bool AOption(PrestaShopSyncOptions option)
		{
			// True only when every bit of option is set, so a combined flag needs all its parts.
			return (Config.Options & option) == option;
		}

		/// <summary>Numéro Polaris → numéro PrestaShop des objets exportés.</summary>
		internal MegaMappageCategory Mappage
		{
			get { return _WebService.Mappage.GetCategory(Ctx, _NomMappage); }
		}

		public void MarkForResyncAll()
		{
			MegaMappageCategory reprise = _WebService.Mappage.GetCategory(Ctx, _NomReprise);
			// Emptied rather than removed: SyncChanges reads an empty date as DebutReprise and an
			// unparsable number as 0, so the next pass starts from the beginning.
			reprise.Set(Ctx, 1, "");
			reprise.Set(Ctx, 2, "");
		}

		/// <summary>
		/// Envoie les lignes modifiées depuis le point de reprise, dans l'ordre de leur modification, en avançant le
		/// point de reprise à chaque ligne. Avec retraits, les objets en quarantaine ou dépubliés sont aussi retirés
		/// de PrestaShop (désactivés ou supprimés selon la ressource) ; sans, ils sont passés.
		/// </summary>
		public void SyncChanges(bool retraits = false)
		{
			using (Ctx.Logs.Do("Exportation vers PrestaShop : {0}", _Libelle))
			{
				Prepare();
				MegaMappageCategory reprise = _WebService.Mappage.GetCategory(Ctx, _NomReprise);
				List<Ligne> lignes;
				do
				{
					// The resume point is read again for each page, because every processed line
					// has moved it.
					string depuis = reprise.Interne2Externe(Ctx, 1);
					if (string.IsNullOrEmpty(depuis))
						depuis = DebutReprise;
					long dernier;
					if (!long.TryParse(reprise.Interne2Externe(Ctx, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out dernier))
						dernier = 0;
					// This is a keyset condition on (tl_reprise, no). Rows with the last sent
					// timestamp are taken only past its number, so a page boundary inside one
					// timestamp neither repeats nor skips rows. For example, point (10:00, 57)
					// takes (10:00, 58) and (10:01, 3) but not (10:00, 57).
					lignes = Lit(string.Format(CultureInfo.InvariantCulture, "(q.tl_reprise > '{0}'::timestamp OR (q.tl_reprise = '{0}'::timestamp AND q.no > {1}))", FormatString.SqlEscape(depuis), dernier), TaillePage);
					foreach (Ligne ligne in lignes)
					{
						Traite(ligne, retraits);
						// Saved after each line, so a stop resumes at the next line. A line
						// refused by PrestaShop also moves the point; another error propagates
						// before this and leaves the line to be sent again.
						reprise.Set(Ctx, 1, ligne.Reprise);
						reprise.Set(Ctx, 2, ligne.No.ToString(CultureInfo.InvariantCulture));
					}
				}
				while (lignes.Count == TaillePage);
			}
		}

		/// <summary>
		/// Le numéro PrestaShop de l'objet Polaris, qui est exporté tout de suite s'il ne l'a pas encore été (un
		/// objet dont dépend celui qu'un autre exportateur envoie) ; null si l'objet n'existe pas, est retiré, ou
		/// n'a pas pu être exporté.
		/// </summary>
		internal string AssureExporte(long no)
		{
			// Number 0 stands for no linked object: null is returned without any query.
			if (no == 0)
				return null;
			string id = Mappage.Interne2Externe(Ctx, no);
			if (string.IsNullOrEmpty(id))
			{
				// Limit 0 means no LIMIT clause. Removals are off here, so a retired object is
				// skipped, stays unmapped and gives null.
				foreach (Ligne ligne in Lit("q.no = " + no.ToString(CultureInfo.InvariantCulture), 0))
					Traite(ligne, false);
				id = Mappage.Interne2Externe(Ctx, no);
			}
			return string.IsNullOrEmpty(id) ? null : id;
		}

		/// <summary>
		/// Envoie tout de suite les lignes qui remplissent la condition (sur les colonnes q.…), sans toucher au point
		/// de reprise.
		/// </summary>
		internal void ExporteSelon(string condition)
		{
			foreach (Ligne ligne in Lit(condition, 0))
				Traite(ligne, false);
		}

		/// <summary>
		/// La requête de l'exportateur : colonnes no, tl, retire et les siennes.
		/// </summary>
		protected abstract string Requete();

		/// <summary>
		/// Crée ou met à jour la ressource PrestaShop de la ligne et garde son numéro dans la correspondance.
		/// </summary>
		protected abstract void Exporte(Ligne ligne);

		/// <summary>
		/// Retire de PrestaShop l'objet en quarantaine ou dépublié ; par défaut rien (ressource partagée par nom).
		/// </summary>
		protected virtual void Retire(Ligne ligne)
		{
		}

		/// <summary>
		/// Début d'un passage : oublie ce qui a été lu de PrestaShop au passage précédent.
		/// </summary>
		protected virtual void Prepare()
		{
		}

		private List<Ligne> Lit(string condition, int limite)
		{
			// A NULL tl is replaced by DebutReprise, so such rows still sort and match the resume
			// condition. The text form of tl_reprise is what Reprise saves, so the stored point is
			// the exact value compared on the next page.
			string sql = string.Format(CultureInfo.InvariantCulture, @"SELECT q.*, q.tl_reprise::TEXT AS reprise
				FROM (SELECT r.*, COALESCE(r.tl, '{0}'::timestamp) AS tl_reprise FROM ({1}) AS r) AS q
				WHERE {2}
				ORDER BY q.tl_reprise, q.no{3}", DebutReprise, Requete(), condition, limite > 0 ? " LIMIT " + limite.ToString(CultureInfo.InvariantCulture) : "");
			List<Ligne> lignes = new List<Ligne>();
			Ctx.SQLReader(sql, delegate (SQLReaderResult result)
			{
				lignes.Add(new Ligne(result.DataReader));
			});
			return lignes;
		}

		private void Traite(Ligne ligne, bool retraits)
		{
			// Checked once per line, so a cancel stops between lines, just after the last saved
			// resume point.
			Ctx.ProgressTraitment.CancelCheck();
			try
			{
				if (!ligne.ARetirer)
					Exporte(ligne);
				else if (retraits)
					Retire(ligne);
			}
			catch (PrestaShopException e) when (e.StatusCode >= HttpStatusCode.BadRequest && e.StatusCode < HttpStatusCode.InternalServerError)
			{
				// PrestaShop refuse cette ligne (donnée invalide…) : elle attend sa prochaine modification. Une autre
				// erreur (boutique injoignable…) arrête le passage, qui reprendra à cette ligne.
				Ctx.Logs.Error(e, "{0} n°{1} refusé par PrestaShop", _Libelle, ligne.No);
			}
		}

		#region Aides aux exportateurs

		/// <summary>Le numéro PrestaShop de l'objet d'un autre exportateur (exporté s'il ne l'est pas encore), ou null.</summary>
		protected static string IdDe(PrestaShopExporter exportateur, long no)
		{
			return exportateur == null ? null : exportateur.AssureExporte(no);
		}

		/// <summary>La ressource PrestaShop n'est pas déjà la correspondance d'un autre objet de cet exportateur.</summary>
		protected bool Libre(string id)
		{
			// An empty number is never free. A number is free only while the reverse lookup finds
			// no internal number (0).
			return !string.IsNullOrEmpty(id) && Mappage.Externe2Interne(Ctx, id) == 0;
		}

		protected static bool EgalSansCasse(string a, string b)
		{
			return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Donne la valeur au champ s'il en a une autre, sans tenir compte de la casse : l'importation de PrestaShop
		/// écrit les adresses en minuscules, et ne doit pas provoquer de renvoi.
		/// </summary>
		protected static void Pose(PrestaShopString champ, string valeur)
		{
			if (!EgalSansCasse(champ.Value, valeur))
				champ.Value = valeur ?? "";
		}

		/// <summary>Même chose pour un texte traduit, dans la langue du site.</summary>
		protected void Pose(PrestaShopLocalizedString champ, string valeur)
		{
			if (!EgalSansCasse(champ.GetValue(Langue), valeur))
				champ.SetValue(Langue, valeur ?? "");
		}

		/// <summary>Donne le numéro au champ s'il en a un autre (vide et 0 sont le même).</summary>
		protected static void Pose(PrestaShopID champ, string valeur)
		{
			// Empty and zero count as the same: an empty value only clears a field that is not
			// already zero.
			if (string.IsNullOrEmpty(valeur) ? !champ.IsZero : champ.Value != valeur)
				champ.Value = valeur;
		}

		/// <summary>Un des champs a changé depuis la lecture de la ressource.</summary>
		protected static bool Modifie(params PrestaShopBaseType[] champs)
		{
			foreach (PrestaShopBaseType champ in champs)
				if (champ.HasBeenModified)
					return true;
			return false;
		}

		/// <summary>
		/// Les ressources PrestaShop qui répondent aux filtres, par nom (sans casse) : pour retrouver une ressource
		/// que le pont n'a pas en correspondance (créée à la main, correspondance perdue) au lieu de la doubler.
		/// </summary>
		protected static Dictionary<string, string> IndexParNom(PrestaShopResource ressource, Func<string> nom, params IFilter[] filtres)
		{
			// Keys ignore case. The first resource with a given name wins, and later ones with the
			// same name are ignored.
			Dictionary<string, string> index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			ressource.ForEach(delegate
			{
				string cle = (nom() ?? "").Trim();
				if (cle != "" && !index.ContainsKey(cle))
					index.Add(cle, ressource.ID);
			}, filtres);
			return index;
		}

		/// <summary>
		/// Le texte sans les caractères que PrestaShop refuse dans un nom (&lt;&gt;;=#{}), coupé à la longueur que
		/// PrestaShop accepte (128 pour un nom de produit, de catégorie ou de valeur).
		/// </summary>
		protected static string NomPropre(string texte, int longueur = 128)
		{
			StringBuilder propre = new StringBuilder();
			// Example: " a<b>;c " gives "abc". A result longer than longueur is cut and then
			// trimmed again, so it may end up shorter than the limit.
			foreach (char c in (texte ?? "").Trim())
				if ("<>;=#{}".IndexOf(c) < 0)
					propre.Append(c);
			string resultat = propre.ToString().Trim();
			return resultat.Length > longueur ? resultat.Substring(0, longueur).Trim() : resultat;
		}

		/// <summary>
		/// Le nom d'adresse (link_rewrite) d'un texte : minuscules sans accents, chiffres, mots séparés par des tirets.
		/// </summary>
		protected static string LienReecrit(string texte)
		{
			StringBuilder lien = new StringBuilder();
			// FormD splits accented letters into a base letter plus marks, and the marks are
			// dropped. Any run of other characters becomes one hyphen: "Robe Été / 2" gives
			// "robe-ete-2".
			foreach (char c in (texte ?? "").Normalize(NormalizationForm.FormD).ToLowerInvariant())
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
					continue;
				if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
					lien.Append(c);
				else if (lien.Length > 0 && lien[lien.Length - 1] != '-')
					lien.Append('-');
			}
			string resultat = lien.ToString().Trim('-');
			if (resultat.Length > 128)
				resultat = resultat.Substring(0, 128).Trim('-');
			// Never empty: a text with no letter or digit gives "polaris".
			return resultat == "" ? "polaris" : resultat;
		}

		#endregion
	}
}
