using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using logger;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.API;

namespace RepGestionBase
{
	/// <summary>
	/// Contexte des objets métier : la connexion à la base, le journal, le cache et le nœud de réplication.
	/// </summary>
	public class ContexteMetier : IDisposable
	{
		public readonly Pool Pool;
		public readonly IDbConnection SqlConnection;
		public readonly ULog Logs;
		public readonly UCacheStore CacheStore;
		public readonly long NoReplicateur;
		public readonly ProgressTraitment ProgressTraitment;
		/// <summary>Profil au nom duquel le traitement est fait.</summary>
		public string NoProfil;
		/// <summary>La licence de l'installation ; sans réglages du service, une licence sans numéro.</summary>
		public global::IOLicence.Licence IOLicence { get; protected set; }

		public ContexteMetier(Pool pool, IDbConnection sqlConnection, ULog logs, UCacheStore cacheStore, long noReplicateur, ProgressTraitment progressTraitment)
		{
			Pool = pool;
			SqlConnection = sqlConnection;
			Logs = logs;
			CacheStore = cacheStore;
			NoReplicateur = noReplicateur;
			ProgressTraitment = progressTraitment;
			// ContexteReplicateur replaces this with the service's licence.
			IOLicence = new global::IOLicence.Licence(null);
		}

		/// <summary>
		/// Première colonne de la première ligne, convertie en T ; defaut si la requête ne rend rien ou NULL.
		/// </summary>
		public T SqlQueryScalar<T>(string sql, T defaut)
		{
			using (IDbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				// ExecuteScalar gives null when there is no row and DBNull for an SQL NULL; both
				// give defaut.
				object valeur = command.ExecuteScalar();
				if (valeur == null || valeur is DBNull)
					return defaut;
				// Converted with the invariant culture, so a text "1.5" reads as one and a half. A
				// value that cannot become T throws.
				return (T)Convert.ChangeType(valeur, typeof(T), CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Exécute la requête et appelle parLigne pour chacune de ses lignes.
		/// </summary>
		public void SQLReader(string sql, Action<SQLReaderResult> parLigne)
		{
			using (IDbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				// Disposing the reader frees the connection for the next command on it.
				using (DataVega reader = new DataVega(command.ExecuteReader()))
				{
					// One result object serves every row: parLigne must read the values during its
					// call and not keep it.
					SQLReaderResult result = new SQLReaderResult(reader);
					while (reader.Read())
						parLigne(result);
				}
			}
		}

		/// <summary>
		/// Exécute la requête ; avec connexionDediee, sur une connexion à elle prise au pool et rendue ensuite : elle ne
		/// voit alors que ce qui est validé, et peut être lancée pendant que la connexion du contexte est occupée (lecture
		/// en cours, transaction ouverte).
		/// </summary>
		public void SQLReader(string sql, Action<SQLReaderResult> parLigne, bool connexionDediee)
		{
			if (!connexionDediee)
			{
				SQLReader(sql, parLigne);
				return;
			}
			// This connection takes no part in the context's transaction. It goes back to the pool
			// in finally, even when parLigne throws.
			IDbConnection connection = Pool.GetConnection(ProgressTraitment);
			try
			{
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = sql;
					using (DataVega reader = new DataVega(command.ExecuteReader()))
					{
						SQLReaderResult result = new SQLReaderResult(reader);
						while (reader.Read())
							parLigne(result);
					}
				}
			}
			finally
			{
				Pool.Delock(connection);
			}
		}

		/// <summary>
		/// Première colonne de la première ligne ; null si la requête ne rend rien ou NULL.
		/// </summary>
		public object SQLReader(string sql)
		{
			using (IDbCommand command = SqlConnection.CreateCommand())
			{
				command.CommandText = sql;
				object valeur = command.ExecuteScalar();
				// Null stands for both an empty result and NULL.
				return valeur is DBNull ? null : valeur;
			}
		}

		/// <summary>
		/// Les nombres de la première colonne de chaque ligne, lus en entier avant d'être rendus (les NULL sont omis).
		/// </summary>
		public List<long> SqlQueryListInt64(string sql)
		{
			List<long> valeurs = new List<long>();
			// Rows are copied into the list, so the reader is closed before the caller runs its
			// next query on this connection.
			SQLReader(sql, r =>
			{
				if (!r.DataReader.IsDBNull(0))
					valeurs.Add(r.DataReader.GetInt64(0));
			});
			return valeurs;
		}

		/// <summary>
		/// Les textes de la première colonne de chaque ligne, lus en entier avant d'être rendus (les NULL sont omis).
		/// </summary>
		public List<string> SqlQueryListString(string sql)
		{
			List<string> valeurs = new List<string>();
			SQLReader(sql, r =>
			{
				if (!r.DataReader.IsDBNull(0))
					valeurs.Add(r.DataReader.GetString(0));
			});
			return valeurs;
		}

		/// <summary>
		/// Chemin d'un nouveau fichier temporaire, créé vide : l'appelant le garde ou le supprime.
		/// </summary>
		public string GetTempFilename()
		{
			// The file is created with zero bytes; nothing here deletes it.
			return Path.GetTempFileName();
		}

		/// <summary>
		/// Transmet le travail au réplicateur ; sur ce nœud il est appliqué à la base, et rend les numéros donnés.
		/// </summary>
		public NoReturns SendToReplicateur(RepJob job)
		{
			// All the job's instructions run in one transaction on the context connection, and the
			// call returns after the commit.
			return new Operation(job).TraitementOperation(ProgressTraitment, new RepEnvironment(CacheStore), SqlConnection);
		}

		public NoReturns SendToReplicateur(Instructions instructions, RepPriorities priorite, JobTypes type, object etat, bool attendre)
		{
			RepJob job = new RepJob();
			// The instructions are copied into a new job, so later changes to the list passed in
			// do not alter it.
			job.Instructions.AddRange(instructions);
			return SendToReplicateur(job);
		}

		public NoReturns SendToReplicateur(Instruction instruction, RepPriorities priorite, JobTypes type, object etat, bool attendre)
		{
			return SendToReplicateur(new RepJob(instruction));
		}

		/// <summary>
		/// Transmet l'instruction avec cette priorité et ce type de travail ; ce nœud l'applique tout de suite, quels
		/// qu'ils soient.
		/// </summary>
		public NoReturns SendToReplicateur(Instruction instruction, RepPriorities priorite, JobTypes type)
		{
			return SendToReplicateur(instruction, priorite, type, null, false);
		}

		/// <summary>
		/// Le traitement est fait hors réseau (poste isolé) : ses documents sont des brouillons. Faux pour un contexte
		/// qui n'est pas celui d'un service.
		/// </summary>
		public virtual bool IsolatedMode
		{
			get { return false; }
		}

		/// <summary>
		/// Caisse en mode école (formation) : ses documents sont des brouillons. Faux pour un contexte qui n'est pas
		/// celui d'un service.
		/// </summary>
		public virtual bool ModeEcoleCaisse
		{
			get { return false; }
		}

		/// <summary>
		/// Created at first use and kept for the life of the context.
		/// </summary>
		private ParamsUtilisateur _UserParams;

		/// <summary>
		/// Les paramètres que lit le traitement fait dans ce contexte.
		/// </summary>
		public ParamsUtilisateur UserParams
		{
			get
			{
				if (_UserParams == null)
					_UserParams = new ParamsUtilisateur(this);
				return _UserParams;
			}
		}

		/// <summary>
		/// Static: shared by every context and thread, hence the lock. A length is read once per
		/// process, so a column changed later keeps its old length here.
		/// </summary>
		private static readonly Dictionary<string, int> _LongueursColonnes = new Dictionary<string, int>();

		/// <summary>
		/// Le texte coupé à la longueur de la colonne (character_maximum_length, lue une fois dans la base), son dernier
		/// caractère remplacé par fin quand il est coupé ; rendu tel quel quand la colonne n'a pas de longueur (text).
		/// </summary>
		public string TruncField(string valeur, string table, string colonne, char fin)
		{
			// For example table "client" and column "nom" give the key "client.nom".
			string cle = table + "." + colonne;
			int longueur;
			lock (_LongueursColonnes)
				if (!_LongueursColonnes.TryGetValue(cle, out longueur))
				{
					// information_schema keeps unquoted names in lower case, so names in another
					// case find no row. A missing column or one with no length (text) is stored as
					// 0, and the value is then returned whole.
					longueur = SqlQueryScalar(string.Format("SELECT character_maximum_length FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = '{0}' AND column_name = '{1}'",
						StringSQL.AddSlash(table), StringSQL.AddSlash(colonne)), 0);
					_LongueursColonnes.Add(cle, longueur);
				}
			return longueur > 0 ? FormatString.Trunc(valeur, longueur, fin) : valeur;
		}

		public virtual void Dispose()
		{
			// Closes the connection; ContexteReplicateur returns it to the pool instead.
			SqlConnection.Dispose();
		}
	}
}
