using System;
using System.Collections.Generic;
using System.Data;
using ralrifen_Clients;
using RepCommon;
using RepGestionBase;

namespace RepMetier
{
	/// <summary>
	/// Un client : sa fiche (membre), sa famille de clients (familleclient : magasin du client) et l'adresse principale
	/// de la famille (adresses sans no_membre, familleclient.no_adresses), que les SetAdresses* renseignent.
	/// </summary>
	public class MetierClient : CMetier
	{
		/// <summary>Bit de membre.flag : le client reçoit la lettre d'information.</summary>
		private const int FlagNewsletter = 0x01;

		private TClassTable _Membre;
		private TClassTable _FamilleClient;
		private TClassTable _Adresses;
		private bool _AdresseRenseignee;
		private bool _FamilleRenseignee;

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
			string condition = "no_membre = " + noMembre;
			if (noMagasin != null)
				condition += string.Format(" AND no_familleclient IN (SELECT no_familleclient FROM familleclient WHERE no_magasin = '{0}')", StringSQL.AddSlash(noMagasin));
			client.Load(ctx, new ChampWhere("membre", condition));
			if (client._Membre["no_familleclient"] != null)
				client.Load(ctx, new ChampWhere("familleclient", "no_familleclient = " + Convert.ToInt64(client._Membre["no_familleclient"])));
			if (client._FamilleClient["no_adresses"] != null)
				client.Load(ctx, new ChampWhere("adresses", "no_adresses = " + Convert.ToInt64(client._FamilleClient["no_adresses"])));
			return client;
		}

		public long? GetMembreNoMembre()
		{
			object no = _Membre["no_membre"];
			return no == null ? (long?)null : Convert.ToInt64(no);
		}

		public void SetMembreNom(string nom)
		{
			_Membre["nom"] = nom;
		}

		public void SetMembrePrenom(string prenom)
		{
			_Membre["prenom"] = prenom;
		}

		public void SetMembreIdent(string ident)
		{
			_Membre["ident"] = ident;
		}

		public void SetMembreMail(string mail)
		{
			_Membre["mail"] = mail;
		}

		public void SetMembreMotDePasse(string motDePasse)
		{
			_Membre["motdepasse"] = motDePasse;
		}

		public void SetMembreSexe(Sexe sexe)
		{
			_Membre["sexe"] = sexe;
		}

		public void SetMembreNewsletter(bool newsletter)
		{
			int flag = _Membre["flag"] == null ? 0 : Convert.ToInt32(_Membre["flag"]);
			_Membre["flag"] = newsletter ? flag | FlagNewsletter : flag & ~FlagNewsletter;
		}

		/// <summary>Téléphone portable du client.</summary>
		public void SetMembreTel1(string tel)
		{
			_Membre["tel1"] = tel;
		}

		/// <summary>Téléphone fixe du client.</summary>
		public void SetMembreTel2(string tel)
		{
			_Membre["tel2"] = tel;
		}

		public void SetFamilleClientNoMagasin(long noMagasin)
		{
			_FamilleClient["no_magasin"] = noMagasin;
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
			_Adresses[colonne] = valeur;
			_AdresseRenseignee = true;
		}

		[ErreurAttribut(@"1 : Ni nom ni adresse e-mail")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> listErreur = new List<int>();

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

			bool avecFamille = _Membre.Creation || !_FamilleClient.Creation || _AdresseRenseignee || _FamilleRenseignee;
			bool avecAdresse = avecFamille && (!_Adresses.Creation || _AdresseRenseignee || _FamilleClient.Creation);
			IDbTransaction transaction = TransactionClient ? ctx.SqlConnection.BeginTransaction() : null;
			try
			{
				if (avecAdresse)
				{
					_Adresses.Sauvegarde(ctx.SqlConnection, transaction);
					Lier(_FamilleClient, "no_adresses", _Adresses["no_adresses"]);
				}
				if (avecFamille)
				{
					_FamilleClient.Sauvegarde(ctx.SqlConnection, transaction);
					Lier(_Membre, "no_familleclient", _FamilleClient["no_familleclient"]);
				}
				_Membre.Sauvegarde(ctx.SqlConnection, transaction);
				if (transaction != null)
					transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
					transaction.Rollback();
				throw;
			}
			ctx.CacheStore.TableChanged("adresses");
			ctx.CacheStore.TableChanged("familleclient");
			ctx.CacheStore.TableChanged("membre");
		}

		private static void Lier(TClassTable table, string colonne, object no)
		{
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
