using System;
using System.Collections;
using System.Collections.Generic;
using InfosReaders;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace sydaZo.GestionCdes
{
	/// <summary>
	/// Un colis d'une commande client (si_colis), en lecture : son transporteur, son adresse d'expédition, son poids et
	/// ses lignes (si_colisdet), une par détail de commande expédié.
	/// </summary>
	public class Colis : IEnumerable<DetailColis>
	{
		/// <summary>Le numéro du colis (no_si_colis).</summary>
		public readonly string NoColis;
		/// <summary>Poids du colis en grammes ; 0 s'il n'a pas été pesé.</summary>
		public readonly int Poids;
		/// <summary>La commande du colis ; null si elle n'existe pas.</summary>
		public readonly CommandeClient Commande;
		/// <summary>Transporteur du colis ; null s'il n'en a pas.</summary>
		public readonly InfosTransporteur Transporteur;
		/// <summary>Adresse où le colis est expédié ; null s'il n'en a pas.</summary>
		public readonly InfosAdresse AdresseExpedition;
		/// <summary>
		/// Filled only by CreateFromNo, in no_si_colisdet order. Enumerating the colis walks this
		/// list.
		/// </summary>
		private readonly List<DetailColis> _Details = new List<DetailColis>();

		private Colis(string noColis, int poids, CommandeClient commande, InfosTransporteur transporteur, InfosAdresse adresseExpedition)
		{
			NoColis = noColis;
			Poids = poids;
			Commande = commande;
			Transporteur = transporteur;
			AdresseExpedition = adresseExpedition;
		}

		/// <summary>
		/// Le colis de ce numéro, avec sa commande ; null s'il n'existe pas ou a été supprimé.
		/// </summary>
		public static Colis CreateFromNo(ProgressTraitment traitment, Pool pool, ParamsUtilisateur userParams, string noColis)
		{
			long no;
			// A non-numeric number gives null, as a missing colis does, instead of throwing.
			if (!long.TryParse(noColis, out no))
				return null;
			string noCde = null, noAdresse = null, noTransporteur = null;
			int poids = 0;
			bool existe = false;
			// Quarantined rows are skipped, so a deleted colis reads as missing.
			new SQLDirectReader(pool, "SELECT c.no_si_entcdecli, c.no_adresses, c.no_si_transporteur, c.poids FROM si_colis AS c WHERE c.quarantaine = 0 AND c.no_si_colis = " + no)
				.OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
				{
					// Only the first row is read, since no_si_colis names a single colis.
					if (result.DataReader.Read())
					{
						existe = true;
						noCde = result.DataReader.GetString(0);
						noAdresse = result.DataReader.GetString(1);
						noTransporteur = result.DataReader.GetString(2);
						poids = result.DataReader.GetInt32(3);
					}
				}).Execute(traitment);
			if (!existe)
				return null;

			// The commande may be null. The colis is still returned, and each of its lines then
			// has a null DetailCdeClient.
			CommandeClient commande = CommandeClient.CreateFromNoCdeClient(traitment, pool, userParams, noCde);
			Colis colis = new Colis(no.ToString(), poids, commande,
				InfosTransporteur.CreateFromNo(traitment, pool, noTransporteur),
				InfosAdresse.CreateFromNo(traitment, pool, noAdresse));
			new SQLDirectReader(pool, "SELECT d.no_si_detcdecli, d.qte_liv FROM si_colisdet AS d WHERE d.quarantaine = 0 AND d.no_si_colis = " + no + " ORDER BY d.no_si_colisdet")
				.OnData(delegate (SQLDirectReader reader, SQLReaderResult result)
				{
					while (result.DataReader.Read())
						colis._Details.Add(new DetailColis(commande == null ? null : commande.GetDetail(result.DataReader.GetString(0)), result.DataReader.GetDecimal(1)));
				}).Execute(traitment);
			return colis;
		}

		/// <summary>
		/// Poids des articles du colis en grammes : somme des poids des modèles (modele.poids) par quantité livrée.
		/// </summary>
		public decimal CalculPoidsColisAutomatique(ContexteMetier ctx)
		{
			// Quarantined lines are left out. For example, a model with poids 250 and qte_liv 3
			// adds 750 g to the sum. NoColis always comes from a parsed long, so Convert.ToInt64
			// cannot fail here.
			return ctx.SqlQueryScalar(string.Format(@"SELECT SUM(m.poids * c.qte_liv) FROM si_colisdet AS c
				JOIN si_detcdecli AS d ON (d.no_si_detcdecli = c.no_si_detcdecli)
				JOIN si_ligcdecli AS l ON (l.no_si_ligcdecli = d.no_si_ligcdecli)
				JOIN critmod AS cc ON (cc.no_critmod = l.no_critmod)
				JOIN modele AS m ON (m.no_modele = cc.no_modele)
				WHERE c.quarantaine = 0 AND c.no_si_colis = {0}", Convert.ToInt64(NoColis)), 0m);
		}

		public IEnumerator<DetailColis> GetEnumerator()
		{
			return _Details.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
