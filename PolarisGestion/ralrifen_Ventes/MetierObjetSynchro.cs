using System;
using RepMetier;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Objet métier des caisses (journées de vente, ventes, cartes de fidélité) : ses lignes sont enregistrées ensemble
	/// par Sauvegarde ; une ligne nouvelle a quarantaine = 0.
	/// </summary>
	public abstract class MetierObjetSynchro : CMetier
	{
		/// <summary>
		/// Nouvelle ligne de la table, à créer.
		/// </summary>
		protected static TClassTable NouvelleLigne(TClassTable parent, string table)
		{
			TClassTable ligne = new TClassTable(parent, new TRefTable(table), null);
			// Set so new rows match the quarantaine = 0 filters of the queries.
			ligne["quarantaine"] = 0;
			return ligne;
		}

		/// <summary>
		/// La ligne de la table qui remplit la condition (la nouvelle ligne à créer s'il n'y en a pas).
		/// </summary>
		protected static TClassTable LigneExistante(RepGestionBase.ContexteMetier ctx, TClassTable parent, string table, string condition)
		{
			TClassTable ligne = new TClassTable(parent, new TRefTable(table), null);
			ligne.Load(ctx.SqlConnection, condition);
			if (ligne.Creation)
				ligne["quarantaine"] = 0;
			return ligne;
		}

		/// <summary>
		/// Donne la valeur à la colonne si elle en a une autre (une ligne inchangée n'est pas réécrite).
		/// </summary>
		protected static void Lie(TClassTable table, string colonne, object valeur)
		{
			// Values are compared as text, so 5 as int and 5 as long are equal and the column is
			// not set again.
			if (table[colonne] == null || Convert.ToString(table[colonne]) != Convert.ToString(valeur))
				table[colonne] = valeur;
		}

		protected static decimal Nombre(TClassTable table, string colonne)
		{
			// A null column reads as 0; use Numero when null must stay null.
			return table[colonne] == null ? 0 : Convert.ToDecimal(table[colonne]);
		}

		protected static long? Numero(TClassTable table, string colonne)
		{
			return table[colonne] == null ? (long?)null : Convert.ToInt64(table[colonne]);
		}
	}
}
