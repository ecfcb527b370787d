using System;
using System.Collections.Generic;
using System.Data;
using RepGestionBase;

namespace norroZo.Utilitaire
{
	/// <summary>
	/// Table de correspondance entre les numéros de Polaris (internes) et ceux d'un système externe (un site
	/// PrestaShop…), rangés par catégorie (clients, adresses, pays, points de reprise…) : mega_mappage_map (le nom de
	/// la table de correspondance), mega_mappage_category (ses catégories), mega_mappage_item (les couples
	/// no_interne / no_externe d'une catégorie). Le mode dit ce qui est gardé en mémoire : Direct, rien (tout est lu en
	/// base) ; Cached et Buffered, les numéros externes déjà lus ; TranslateAll, chaque catégorie entière, dans les deux
	/// sens. Les écritures vont toujours à la base tout de suite.
	/// </summary>
	public class MegaMappage
	{
		public readonly string Nom;
		public readonly MegaMappageMode Mode;
		private readonly long _MappageID;
		private readonly Dictionary<string, MegaMappageCategory> _Categories = new Dictionary<string, MegaMappageCategory>();

		/// <summary>
		/// La table de correspondance de ce nom, créée si elle n'existe pas encore.
		/// </summary>
		public MegaMappage(ContexteMetier ctx, string name, MegaMappageMode mode)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Une table de correspondance doit avoir un nom", "name");
			Nom = name;
			Mode = mode;
			// Insert-or-ignore followed by a select, so two callers creating the same name end up
			// with the same row. ON CONFLICT (nom) requires a unique constraint on nom.
			Execute(ctx, "INSERT INTO mega_mappage_map (nom) VALUES (@p0) ON CONFLICT (nom) DO NOTHING", name);
			_MappageID = Convert.ToInt64(Scalar(ctx, "SELECT no_mega_mappage_map FROM mega_mappage_map WHERE nom = @p0", name));
		}

		/// <summary>Le numéro de la table de correspondance (mega_mappage_map.no_mega_mappage_map).</summary>
		public long MappageID
		{
			get { return _MappageID; }
		}

		/// <summary>
		/// La catégorie de ce nom, créée si elle n'existe pas encore ; le même objet pour le même nom.
		/// </summary>
		public MegaMappageCategory GetCategory(ContexteMetier ctx, string name)
		{
			// The lock gives concurrent callers one shared object per category name. The database
			// round trips run while it is held.
			lock (_Categories)
			{
				MegaMappageCategory categorie;
				if (!_Categories.TryGetValue(name, out categorie))
				{
					Execute(ctx, "INSERT INTO mega_mappage_category (no_mega_mappage_map, nom) VALUES (@p0, @p1) ON CONFLICT (no_mega_mappage_map, nom) DO NOTHING", _MappageID, name);
					long no = Convert.ToInt64(Scalar(ctx, "SELECT no_mega_mappage_category FROM mega_mappage_category WHERE no_mega_mappage_map = @p0 AND nom = @p1", _MappageID, name));
					categorie = new MegaMappageCategory(this, no, name);
					_Categories.Add(name, categorie);
				}
				return categorie;
			}
		}

		/// <summary>
		/// Oublie ce que les catégories ont gardé en mémoire : à appeler après une modification faite en base sans elles.
		/// </summary>
		public void ResetCache()
		{
			lock (_Categories)
				foreach (MegaMappageCategory categorie in _Categories.Values)
					categorie.ResetCache();
		}

		internal static int Execute(ContexteMetier ctx, string sql, params object[] valeurs)
		{
			using (IDbCommand command = Commande(ctx, sql, valeurs))
				return command.ExecuteNonQuery();
		}

		/// <summary>
		/// A DBNull result and an empty result (null from ExecuteScalar) both come back as null.
		/// </summary>
		internal static object Scalar(ContexteMetier ctx, string sql, params object[] valeurs)
		{
			using (IDbCommand command = Commande(ctx, sql, valeurs))
			{
				object valeur = command.ExecuteScalar();
				return valeur is DBNull ? null : valeur;
			}
		}

		/// <summary>
		/// Commande sur la connexion du contexte, ses paramètres @p0… pris dans l'ordre.
		/// </summary>
		internal static IDbCommand Commande(ContexteMetier ctx, string sql, params object[] valeurs)
		{
			IDbCommand command = ctx.SqlConnection.CreateCommand();
			command.CommandText = sql;
			// Parameters are named p0, p1… by position, so the SQL must use @p0… in the order of
			// the values.
			for (int i = 0; i < valeurs.Length; i++)
			{
				IDbDataParameter parametre = command.CreateParameter();
				parametre.ParameterName = "p" + i;
				parametre.Value = valeurs[i] ?? DBNull.Value;
				// A null is sent as DBNull typed as a string, like string values. Other types are
				// left to the provider.
				if (valeurs[i] == null || valeurs[i] is string)
					parametre.DbType = DbType.String;
				command.Parameters.Add(parametre);
			}
			return command;
		}
	}
}
