using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ralrifen_Clients;
using RepCommon;
using RepGestionBase;
using TemplateObjet.API;

namespace RepMetier
{
	/// <summary>
	/// Un client : sa fiche (membre), sa famille de clients (familleclient : magasin du client) et l'adresse principale
	/// de la famille (adresses sans no_membre, familleclient.no_adresses), que les SetAdresses* renseignent ; ses listes
	/// de diffusion (clidiffusionlien) et, pour SetNoTypeCarte, sa carte de fidélité.
	/// </summary>
	public class MetierClient : CMetier
	{
		/// <summary>Bit de membre.flag : le client reçoit la lettre d'information.</summary>
		private const int FlagNewsletter = 0x01;

		/// <summary>
		/// Listed first, so IsCreation answers for the member row.
		/// </summary>
		private TClassTable _Membre;
		private TClassTable _FamilleClient;
		private TClassTable _Adresses;
		/// <summary>
		/// Set by SetAdresses* and never reset; asks Sauvegarde to write the address, and the
		/// family that points to it.
		/// </summary>
		private bool _AdresseRenseignee;
		/// <summary>
		/// Set by SetFamilleClientNoMagasin; makes Sauvegarde write the family even for a client
		/// who had none.
		/// </summary>
		private bool _FamilleRenseignee;
		/// <summary>Une valeur a été changée depuis le chargement (IsChanged).</summary>
		private bool _Change;
		/// <summary>Listes de diffusion du client en base.</summary>
		private readonly HashSet<long> _Listes = new HashSet<long>();
		/// <summary>
		/// Holds only lists not in _Listes; a list is never in both pending sets.
		/// </summary>
		private readonly HashSet<long> _ListesAjoutees = new HashSet<long>();
		/// <summary>
		/// Holds only lists already in _Listes.
		/// </summary>
		private readonly HashSet<long> _ListesRetirees = new HashSet<long>();
		/// <summary>
		/// null: no card requested; cleared after each save.
		/// </summary>
		private long? _NoTypeCarte;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Membre = new TClassTable(Parent, new Ref_Quarantaine("membre"), ContexteCMetier);
			_FamilleClient = new TClassTable(Parent, new Ref_Quarantaine("familleclient"), ContexteCMetier);
			_Adresses = new TClassTable(Parent, new Ref_Quarantaine("adresses"), ContexteCMetier);
			return new TClassTable[] { _Membre, _FamilleClient, _Adresses };
		}

		/// <summary>
		/// Nouveau client qui sera créé avec ce numéro (un numéro déjà connu d'un site).
		/// </summary>
		public static MetierClient CreerAvecNumeroInterne(long noMembre)
		{
			MetierClient client = new MetierClient();
			client._Membre["no_membre"] = noMembre;
			return client;
		}

		/// <summary>
		/// Le client de ce numéro, avec sa famille et son adresse principale ; noMagasin, s'il est donné, restreint aux
		/// clients de ce magasin (familleclient.no_magasin). Sans client, l'objet reste à créer (IsCreation).
		/// </summary>
		public static MetierClient LoadFromClient(ContexteMetier ctx, long noMembre, string noMagasin)
		{
			MetierClient client = new MetierClient();
			// noMembre is a long, so only digits reach the SQL; noMagasin goes through
			// StringSQL.AddSlash.
			string condition = "no_membre = " + noMembre;
			if (noMagasin != null)
				condition += string.Format(" AND no_familleclient IN (SELECT no_familleclient FROM familleclient WHERE no_magasin = '{0}')", StringSQL.AddSlash(noMagasin));
			client.Load(ctx, new ChampWhere("membre", condition));
			// Chained loads: the family only if the member row names one, the address only if the
			// family names one.
			if (client._Membre["no_familleclient"] != null)
				client.Load(ctx, new ChampWhere("familleclient", "no_familleclient = " + Convert.ToInt64(client._Membre["no_familleclient"])));
			if (client._FamilleClient["no_adresses"] != null)
				client.Load(ctx, new ChampWhere("adresses", "no_adresses = " + Convert.ToInt64(client._FamilleClient["no_adresses"])));
			// A client that was not found has no lists to read.
			if (!client.IsCreation())
				foreach (long liste in ctx.SqlQueryListInt64("SELECT no_clidiffusion FROM clidiffusionlien WHERE no_membre = " + noMembre))
					client._Listes.Add(liste);
			return client;
		}

		/// <summary>
		/// Le client de cette adresse e-mail (casse et blancs ignorés ; d'abord celui qui a un mot de passe, puis le plus
		/// ancien), comme LoadFromClient ; noMagasin, s'il est donné, restreint aux clients de ce magasin ; avecQuarantaine :
		/// aussi les clients en quarantaine. Sans client (ou sans adresse), l'objet reste à créer (IsCreation).
		/// </summary>
		public static MetierClient LoadMail(ContexteMetier ctx, string mail, string noMagasin, bool avecQuarantaine)
		{
			// null or blank mail gives an empty object without any query.
			string cherche = mail == null ? "" : mail.Trim().ToLower();
			if (cherche == "")
				return new MetierClient();
			string condition = string.Format("LOWER(TRIM(mail)) = '{0}'", FormatString.SqlEscape(cherche));
			if (!avecQuarantaine)
				condition += " AND quarantaine = 0";
			if (noMagasin != null)
				condition += string.Format(" AND no_familleclient IN (SELECT no_familleclient FROM familleclient WHERE no_magasin = '{0}')", StringSQL.AddSlash(noMagasin));
			// Clients with a non-empty password sort first, then the lowest number: members 12 (no
			// password) and 30 (password) give 30. 0 when no row matches.
			long noMembre = ctx.SqlQueryScalar("SELECT no_membre FROM membre WHERE " + condition + " ORDER BY (COALESCE(motdepasse, '') <> '') DESC, no_membre LIMIT 1", 0L);
			// 0 is taken as "not found", so a client numbered 0 cannot be found this way.
			return noMembre == 0 ? new MetierClient() : LoadFromClient(ctx, noMembre, noMagasin);
		}

		/// <summary>
		/// Une valeur du client a changé depuis son chargement (pour un nouveau client : une valeur a été donnée).
		/// </summary>
		public bool IsChanged()
		{
			return _Change || _ListesAjoutees.Count > 0 || _ListesRetirees.Count > 0;
		}

		/// <summary>
		/// Donne la valeur à la colonne ; une valeur différente de celle qu'elle avait est un changement (IsChanged).
		/// </summary>
		private void Ecrit(TClassTable table, string colonne, object valeur)
		{
			// Only _Change depends on the comparison; the column is written, and so marked
			// modified, either way.
			if (!Pareil(table[colonne], valeur))
				_Change = true;
			table[colonne] = valeur;
		}

		private static bool Pareil(object a, object b)
		{
			// Enums become their number and bools 1/0, so Sexe compares equal to the integer read
			// from the base.
			a = Normalise(a);
			b = Normalise(b);
			// null equals only null; "" and null differ.
			if (a == null || b == null)
				return a == null && b == null;
			// Numbers compare by value across types: 5, 5L and 5.0 are equal.
			if (EstNombre(a) && EstNombre(b))
				return Convert.ToDecimal(a) == Convert.ToDecimal(b);
			// Anything else compares by invariant text.
			return Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture);
		}

		private static object Normalise(object valeur)
		{
			if (valeur is Enum)
				return Convert.ToInt64(valeur);
			if (valeur is bool)
				return (bool)valeur ? 1 : 0;
			return valeur;
		}

		private static bool EstNombre(object valeur)
		{
			return valeur is int || valeur is long || valeur is short || valeur is decimal || valeur is double || valeur is float;
		}

		public long? GetMembreNoMembre()
		{
			object no = _Membre["no_membre"];
			return no == null ? (long?)null : Convert.ToInt64(no);
		}

		public void SetMembreNom(string nom)
		{
			Ecrit(_Membre, "nom", nom);
		}

		public void SetMembrePrenom(string prenom)
		{
			Ecrit(_Membre, "prenom", prenom);
		}

		public void SetMembreIdent(string ident)
		{
			Ecrit(_Membre, "ident", ident);
		}

		public void SetMembreMail(string mail)
		{
			Ecrit(_Membre, "mail", mail);
		}

		public void SetMembreMotDePasse(string motDePasse)
		{
			Ecrit(_Membre, "motdepasse", motDePasse);
		}

		public void SetMembreSexe(Sexe sexe)
		{
			Ecrit(_Membre, "sexe", sexe);
		}

		public void SetMembreNewsletter(bool newsletter)
		{
			// Other bits are kept: flag 6 with newsletter gives 7; flag 7 without gives 6.
			int flag = _Membre["flag"] == null ? 0 : Convert.ToInt32(_Membre["flag"]);
			Ecrit(_Membre, "flag", newsletter ? flag | FlagNewsletter : flag & ~FlagNewsletter);
		}

		/// <summary>Téléphone portable du client.</summary>
		public void SetMembreTel1(string tel)
		{
			Ecrit(_Membre, "tel1", tel);
		}

		/// <summary>Téléphone fixe du client.</summary>
		public void SetMembreTel2(string tel)
		{
			Ecrit(_Membre, "tel2", tel);
		}

		public void SetFamilleClientNoMagasin(long noMagasin)
		{
			Ecrit(_FamilleClient, "no_magasin", noMagasin);
			_FamilleRenseignee = true;
		}

		public long? GetAdressesNoPays()
		{
			object no = _Adresses["no_pays"];
			return no == null ? (long?)null : Convert.ToInt64(no);
		}

		public void SetAdressesRaisonSociale(string raisonSociale)
		{
			SetAdresses("raisonsociale", raisonSociale);
		}

		public void SetAdressesAdresse1(string adresse)
		{
			SetAdresses("adresse1", adresse);
		}

		public void SetAdressesAdresse2(string adresse)
		{
			SetAdresses("adresse2", adresse);
		}

		public void SetAdressesAdresse3(string adresse)
		{
			SetAdresses("adresse3", adresse);
		}

		public void SetAdressesCodePostal(string codePostal)
		{
			SetAdresses("code_postal", codePostal);
		}

		public void SetAdressesVille(string ville)
		{
			SetAdresses("ville", ville);
		}

		public void SetAdressesNoPays(long noPays)
		{
			SetAdresses("no_pays", noPays);
		}

		public void SetAdressesTel1(string tel)
		{
			SetAdresses("tel1", tel);
		}

		private void SetAdresses(string colonne, object valeur)
		{
			Ecrit(_Adresses, colonne, valeur);
			// Any address value, even an unchanged one, counts as the address being given.
			_AdresseRenseignee = true;
		}

		/// <summary>Le client est le chef de sa famille de clients.</summary>
		public void SetMembreChef(bool chef)
		{
			// Stored as 1/0, not as a bool.
			Ecrit(_Membre, "chef", chef ? 1 : 0);
		}

		public void SetMembreMemo(string memo)
		{
			Ecrit(_Membre, "memo", memo);
		}

		/// <summary>
		/// Date de naissance (jj1, mm1, aa1 : premier anniversaire du client) ; null l'efface.
		/// </summary>
		public void SetMembreDateDeNaissance(DateTime? date)
		{
			// Written as three columns: 9 March 2001 gives jj1 = 9, mm1 = 3, aa1 = 2001; null
			// clears all three.
			Ecrit(_Membre, "jj1", date == null ? (object)null : date.Value.Day);
			Ecrit(_Membre, "mm1", date == null ? (object)null : date.Value.Month);
			Ecrit(_Membre, "aa1", date == null ? (object)null : date.Value.Year);
		}

		/// <summary>
		/// À l'enregistrement, le client reçoit une carte de fidélité de ce type s'il n'en a pas déjà une.
		/// </summary>
		public void SetNoTypeCarte(long noTypeCarte)
		{
			_NoTypeCarte = noTypeCarte;
		}

		/// <summary>
		/// Le client est inscrit à la liste de diffusion (clidiffusionlien.no_clidiffusion) à l'enregistrement.
		/// </summary>
		public void AddListDiffustion(int noListe)
		{
			// Keeps the invariant: adding a list already in the base only cancels a pending
			// removal.
			_ListesRetirees.Remove(noListe);
			if (!_Listes.Contains(noListe))
				_ListesAjoutees.Add(noListe);
		}

		/// <summary>
		/// Le client est retiré de la liste de diffusion à l'enregistrement.
		/// </summary>
		public void RemoveListDiffustion(int noListe)
		{
			_ListesAjoutees.Remove(noListe);
			// Removing a list not in the base only cancels a pending addition.
			if (_Listes.Contains(noListe))
				_ListesRetirees.Add(noListe);
		}

		[ErreurAttribut(@"1 : Ni nom ni adresse e-mail")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> listErreur = new List<int>();

			// Error only when both name and mail are null, empty or blank.
			if (string.IsNullOrWhiteSpace((string)_Membre["nom"]) && string.IsNullOrWhiteSpace((string)_Membre["mail"]))
				listErreur.Add(1);

			return listErreur;
		}

		/// <summary>
		/// Enregistre l'adresse principale, la famille qui la désigne, puis la fiche qui désigne la famille. Un nouveau
		/// client a toujours sa famille et son adresse principale ; un client existant sans famille n'en reçoit une que
		/// si son adresse ou son magasin ont été renseignés.
		/// </summary>
		public override void Sauvegarde(ContexteMetier ctx, bool controle)
		{
			Controle(ctx, controle);

			// A new client always gets a family. An existing family is always passed to its save,
			// which skips it if unchanged. Otherwise a family is written only when the address or
			// shop was given.
			bool avecFamille = _Membre.Creation || !_FamilleClient.Creation || _AdresseRenseignee || _FamilleRenseignee;
			// Needs a family. An existing address is kept in the save, a given address is written,
			// and a family being created always gets an address. An existing family without an
			// address, with nothing set, gets none.
			bool avecAdresse = avecFamille && (!_Adresses.Creation || _AdresseRenseignee || _FamilleClient.Creation);
			IDbTransaction transaction = TransactionClient ? ctx.SqlConnection.BeginTransaction() : null;
			try
			{
				// Order is needed: the address number is known only after its insert. The family
				// needs it, and the member needs the family's number.
				if (avecAdresse)
				{
					_Adresses.Sauvegarde(ctx.SqlConnection, transaction);
					// Lier assigns only when the number differs, so an unchanged link causes no
					// update.
					Lier(_FamilleClient, "no_adresses", _Adresses["no_adresses"]);
				}
				if (avecFamille)
				{
					// Set only on the first insert, unless a value was already given.
					if (_FamilleClient.Creation && _FamilleClient["date_create"] == null)
						_FamilleClient["date_create"] = DateTime.Now;
					_FamilleClient.Sauvegarde(ctx.SqlConnection, transaction);
					Lier(_Membre, "no_familleclient", _FamilleClient["no_familleclient"]);
				}
				_Membre.Sauvegarde(ctx.SqlConnection, transaction);
				// Lists and card need no_membre, known only once the member row is saved.
				SauvegardeListes(ctx, transaction);
				SauvegardeCarte(ctx);
				if (transaction != null)
					transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
					transaction.Rollback();
				throw;
			}
			// Reset only after success; after a failure IsChanged stays true.
			_Change = false;
			// All five tables are reported changed, whatever was actually written.
			ctx.CacheStore.TableChanged("adresses");
			ctx.CacheStore.TableChanged("familleclient");
			ctx.CacheStore.TableChanged("membre");
			ctx.CacheStore.TableChanged("clidiffusionlien");
			ctx.CacheStore.TableChanged("carte");
		}

		/// <summary>
		/// Inscrit le client aux listes ajoutées, le retire des listes retirées.
		/// </summary>
		private void SauvegardeListes(ContexteMetier ctx, IDbTransaction transaction)
		{
			// The member was saved just before, so the number is set.
			long noMembre = GetMembreNoMembre().Value;
			foreach (long liste in _ListesAjoutees)
			{
				// A plain TRefTable has no quarantine handler, so quarantaine is set by hand
				// below.
				TClassTable lien = new TClassTable(null, new TRefTable("clidiffusionlien"), null);
				lien["no_clidiffusion"] = liste;
				lien["no_membre"] = noMembre;
				lien["quarantaine"] = 0;
				lien.Sauvegarde(ctx.SqlConnection, transaction);
			}
			foreach (long liste in _ListesRetirees)
				using (IDbCommand command = ctx.SqlConnection.CreateCommand())
				{
					command.Transaction = transaction;
					// Both values are longs, so only digits reach the SQL.
					command.CommandText = string.Format("DELETE FROM clidiffusionlien WHERE no_clidiffusion = {0} AND no_membre = {1}", liste, noMembre);
					command.ExecuteNonQuery();
				}
			// The pending changes join the known lists, so a second save writes nothing again.
			_Listes.UnionWith(_ListesAjoutees);
			_Listes.ExceptWith(_ListesRetirees);
			_ListesAjoutees.Clear();
			_ListesRetirees.Clear();
		}

		/// <summary>
		/// Donne au client une carte du type SetNoTypeCarte s'il n'en a pas (dans la transaction de l'enregistrement).
		/// </summary>
		private void SauvegardeCarte(ContexteMetier ctx)
		{
			if (_NoTypeCarte == null)
				return;
			long noMembre = GetMembreNoMembre().Value;
			// Only a card of this type that is out of quarantine counts as already held.
			if (ctx.SqlQueryScalar(string.Format("SELECT COUNT(*) FROM carte WHERE quarantaine = 0 AND no_membre = {0} AND no_typecarte = {1}", noMembre, _NoTypeCarte.Value), 0L) == 0)
			{
				MetierCarteClient carte = new MetierCarteClient(this);
				// The card opens no transaction of its own; with TransactionClient, it runs while
				// this save's transaction is open.
				carte.TransactionClient = false;
				carte.SetCarteClientDateEmit(DateTime.Today);
				carte.SetCarteClientNoTypeCarte(ctx, _NoTypeCarte.Value);
				// false: the card is saved without its ListCheckData check.
				carte.Sauvegarde(ctx, false);
			}
			// Cleared even when a card already existed, so the next save does not check again.
			_NoTypeCarte = null;
		}

		private static void Lier(TClassTable table, string colonne, object no)
		{
			// Compared as text: 42 and 42L are equal, and null equals "".
			if (Convert.ToString(table[colonne]) != Convert.ToString(no))
				table[colonne] = no;
		}

		private class Ref_Quarantaine : TRefTable
		{
			public Ref_Quarantaine(string table)
				: base(table)
			{
				base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
				{
					e.Parent["quarantaine"] = 0;
				};
			}
		}
	}
}
