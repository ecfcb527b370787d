/*
 * Wraps a single adresses row in a TClassTable. The factories either preset the key for a new
 * address or load an existing row by number. The setters write columns through the indexer, which
 * marks them for CMetier.Sauvegarde to insert or update. Before saving, ListCheckData checks that
 * the referenced client and country exist.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;

namespace RepMetier
{
	/// <summary>
	/// Une adresse (adresses) : celle d'un client (no_membre), ou l'adresse de groupe d'une famille de clients
	/// (familleclient.no_adresses, sans no_membre).
	/// </summary>
	public class MetierAdresses : CMetier
	{
		private TClassTable _Adresses;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Adresses = new TClassTable(Parent, new Ref_Adresses(), ContexteCMetier);
			// Because this is the only table, IsCreation and the base Load and Sauvegarde work on
			// this one row.
			return new TClassTable[] { _Adresses };
		}

		/// <summary>
		/// Nouvelle adresse qui sera créée avec ce numéro (un numéro déjà connu d'un site).
		/// </summary>
		public static MetierAdresses CreerAvecNumeroInterne(long noAdresses)
		{
			MetierAdresses adresse = new MetierAdresses();
			// Setting the key marks it modified, so an insert writes this number and
			// TClassTable.Sauvegarde then advances the key's sequence past the largest number.
			adresse._Adresses["no_adresses"] = noAdresses;
			return adresse;
		}

		/// <summary>
		/// L'adresse de ce numéro ; sans ligne de ce numéro, l'objet reste à créer (IsCreation).
		/// </summary>
		public static MetierAdresses LoadFromAdresses(ContexteMetier ctx, long noAdresses)
		{
			MetierAdresses adresse = new MetierAdresses();
			// Load reads at most one row; if none matches, Creation stays true and the next save
			// inserts.
			adresse.Load(ctx, new ChampWhere("adresses", "no_adresses = " + noAdresses));
			return adresse;
		}

		/// <summary>
		/// Le client de l'adresse ; null pour une adresse de groupe.
		/// </summary>
		public long? GetAdressesNoMembre()
		{
			object no = _Adresses["no_membre"];
			// Null covers both a NULL column and one never set, as with a group address.
			return no == null ? (long?)null : Convert.ToInt64(no);
		}

		public void SetAdressesNoMembre(long noMembre)
		{
			_Adresses["no_membre"] = noMembre;
		}

		public void SetAdressesTypeAdresse(TypeAdresses type)
		{
			_Adresses["type_adresse"] = type;
		}

		public void SetAdressesMemo(string memo)
		{
			_Adresses["memo"] = memo;
		}

		public void SetAdressesLibelle(string libelle)
		{
			_Adresses["libelle"] = libelle;
		}

		public void SetAdressesRaisonSociale(string raisonSociale)
		{
			_Adresses["raisonsociale"] = raisonSociale;
		}

		public void SetAdressesAdresse1(string adresse)
		{
			_Adresses["adresse1"] = adresse;
		}

		public void SetAdressesAdresse2(string adresse)
		{
			_Adresses["adresse2"] = adresse;
		}

		public void SetAdressesAdresse3(string adresse)
		{
			_Adresses["adresse3"] = adresse;
		}

		public void SetAdressesCodePostal(string codePostal)
		{
			_Adresses["code_postal"] = codePostal;
		}

		public void SetAdressesVille(string ville)
		{
			_Adresses["ville"] = ville;
		}

		public void SetAdressesNoPays(long noPays)
		{
			_Adresses["no_pays"] = noPays;
		}

		public void SetAdressesTel1(string tel)
		{
			_Adresses["tel1"] = tel;
		}

		[ErreurAttribut(@"1 : Client de l'adresse introuvable
2 : Pays de l'adresse introuvable")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> listErreur = new List<int>();

			long? noMembre = GetAdressesNoMembre();
			// Only clients with quarantaine = 0 count, so a quarantined client also gives error 1;
			// an address without no_membre skips this check.
			if (noMembre != null && ContexteMetier.SqlQueryScalar("SELECT COUNT(*) FROM membre WHERE quarantaine = 0 AND no_membre = " + noMembre, 0L) == 0)
				listErreur.Add(1);

			// There is no getter for the country, so it is read raw; an unset country skips error
			// 2.
			object noPays = _Adresses["no_pays"];
			if (noPays != null && ContexteMetier.SqlQueryScalar("SELECT COUNT(*) FROM pays WHERE no_pays = " + Convert.ToInt64(noPays), 0L) == 0)
				listErreur.Add(2);

			return listErreur;
		}

		private class Ref_Adresses : TRefTable
		{
			public Ref_Adresses()
				: base("adresses")
			{
				base.EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
				{
					// Each address row this object builds starts out of quarantine.
					e.Parent["quarantaine"] = 0;
				};
			}
		}
	}
}
