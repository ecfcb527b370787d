/*
 * Builds SQL queries that read changed rows of a table and writes each row as an XML-like element
 * into a push message for a site. A pusher describes its table, alias, key and output columns
 * through an array of maps. ComputeGetDataQuery turns these into a SELECT with a fixed column
 * order: revision date, key, a liveness flag, then the map columns. CompletePushMessageWithRev
 * reads a page of rows after a given revision, and CompletePushMessageWithIds reads explicit ids
 * and throws if any are missing. Both go through CompletePushMessage, which reads columns in that
 * same order and tracks the last revision seen. Subclasses supply the maps, the dependencies and,
 * for articles, a whole custom aggregated query.
 */
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using TemplateObjet;
using norroZo.Utilitaire;

namespace sydaZo.IPSIO.garvarenPushers
{
	/// <summary>
	/// Le pusher, le gardien de d'la donnée.
	/// Il doit envoyer les catégories, modèles, articles, scénarios, référencements, unités de stockage, etc ...
	/// Le pusher effectue un cycle à l'infini : 
	/// Envoyer des données, s'endormir, se réveiller, envoyer des données, etc ...
	/// Il peut se réveiller sur ordre, ou périodiquement.
	/// Les procédures d'envoi doivent certifier le sucés ou l'échec de la tâche à terminer.
	/// Les dates d'horloges doivent êtres encodées SANS TIMEZONE dans le format ISO 8061 !
	///
	/// revision = date de modif au format ISO + No du PK par séparateur | pour les objets composés de plusieurs tables.
	/// </summary>
	[Obsolete]
	internal abstract class garvarenPusher
	{
		#region Classes Privées

		/// <summary>
		/// Thrown when a fetch by explicit ids returns a row whose liveness flag is false. The
		/// message names the table and the row's first map value.
		/// </summary>
		public class MustNotPushException : Exception
		{
			public MustNotPushException(string Table, string Ref) : base(LoadResources.LoadPack.StringFormat("Le site réclame l'enregistrement {0}/{1}, mais celui-ci ne devrait normalement pas y figurer !", Table, Ref))
			{}
		}

		/// <summary>
		/// A joined table whose t_lastmodif also counts toward a row's revision. The query builders
		/// below read only alias, and append ".t_lastmodif" to it.
		/// </summary>
		public struct Dependency
		{
			public string alias;
			public string pk;

			public Dependency(string alias, string pk)
			{
				this.alias = alias;
				this.pk = pk;
			}
		}

		/// <summary>
		/// One output element per row. It takes one of three forms: a plain qualified column such
		/// as "t.libelle"; an element name with one or more SQL expressions tried in order as
		/// fallbacks; or a photo id column whose photo is sent as base64.
		/// </summary>
		protected struct garvarenPusherMap
		{
			public string Alias;
			public string GARVARENName;
			public string[] SqlFieldsName;
			public bool isPhoto;

			/// <summary>
			/// For a plain map the name doubles as the column. For example "art.no_critmod" gives
			/// Alias "art." (dot kept) and element name "no_critmod", while a name without a dot
			/// keeps Alias empty.
			/// </summary>
			private garvarenPusherMap(string garvarenName, params string[] sqlField)
			{
				GARVARENName = garvarenName;
				Alias = "";
				SqlFieldsName = sqlField;
				isPhoto = false;

				if(SqlFieldsName == null)
				{
					int Sep = garvarenName.IndexOf('.');

					if (Sep >= 0)
					{
						Alias = garvarenName.Substring(0, Sep + 1);
						GARVARENName = garvarenName.Substring(Sep + 1);
					}
				}
			}

			/// <summary>
			/// Writes this map's part of the SELECT list. A plain map rebuilds alias plus name.
			/// Otherwise every expression is written comma-separated, so each takes its own result
			/// column, e.g. "si.libelle, t.libelle". CompletePushMessage advances its column index
			/// by the same count.
			/// </summary>
			public void CompleteStringBuilder(StringBuilder SB)
			{
				if(SqlFieldsName == null)
				{
					SB.Append(Alias);
					SB.Append(GARVARENName);
					return;
				}

				bool isFirst = true;

				foreach (string s in SqlFieldsName)
				{
					if(isFirst)
					{
						isFirst = false;
					}
					else
						SB.Append(", ");

					SB.Append(s);
				}
			}

			public static garvarenPusherMap Create(string garvarenName)
			{
				return new garvarenPusherMap(garvarenName, null);
			}

			public static garvarenPusherMap Create(string garvarenName, params string[] sqlFields)
			{
				return new garvarenPusherMap(garvarenName, sqlFields);
			}

			/// <summary>
			/// The single column holds a numeric photo id. CompletePushMessage converts it to
			/// Int64, loads the stream and writes it as base64 instead of the id.
			/// </summary>
			public static garvarenPusherMap CreatePhoto(string garvarenName, string photoField)
			{
				var t = new garvarenPusherMap(garvarenName, photoField);
				t.isPhoto = true;
				return t;
			}
		}
		#endregion

		#region Attributs & Propriétés
		/// <summary>
		/// Row cap for REV queries, so each call sends at most one page. The constructor always
		/// overwrites the default 50.
		/// </summary>
		public readonly int LimitTip = 50;
		public readonly string TableName = "";
		public readonly string garvarenName = "";
		public bool PerformKeepOnly = true;

		/// <summary>
		/// Tableau des dépendances à avoir afin de surveiller les modifications de dates.
		/// </summary>
		protected Dependency[] _Dependencies;
		/// <summary>
		/// Virtual so a subclass can compute dependencies. Null or empty means only the table's own
		/// t_lastmodif defines the revision.
		/// </summary>
		public virtual Dependency[] Dependencies { get
		{
			return _Dependencies;
		}
		}

		/// <summary>
		/// Empty string means not yet computed.
		/// </summary>
		private string _CacheGARVARENMergeKey = "";
		/// <summary>
		/// La clef IPSIO indisciutable du pusher . Peut être altérer en fonction du résultat de SqlPrimaryKeyParam :
		/// - Si SqlPrimaryKeyParam est vide, la valeur de la clef renvoyée sera préfixée par l'alias.
		/// - Si SqlPrimaryKeyParam n'est pas vide, ce sera la première clef de SqlPrimaryKeyParam qui sera renvoyée.
		/// </summary>
		public virtual string GARVARENMergeKey
		{
			get
			{
				// Only the first map is examined, since both branches break on it. A fallback map
				// yields its first expression; a plain one yields alias plus name, e.g.
				// "t.no_categorie1". With null maps the result is TableAlias + ".no_" + TableName.
				// With an empty map array the result stays empty and is recomputed on each read.
				if (_CacheGARVARENMergeKey == "")
				{
					if (_Maps != null)
					{
						foreach (var item in _Maps)
						{
							if (item.SqlFieldsName != null)
							{
								_CacheGARVARENMergeKey = item.SqlFieldsName[0];
								break;
							}
							else
							{
								_CacheGARVARENMergeKey = item.Alias + item.GARVARENName;
								break;
							}
						}
					}
					else
						if(TableAlias != "")
						_CacheGARVARENMergeKey = TableAlias + ".no_" + TableName;
					else
						_CacheGARVARENMergeKey = "no_" + TableName;
				}
				
				return _CacheGARVARENMergeKey;
			}
		}

		/// <summary>
		/// Un champ personnalisé en plus (optionnel).
		/// </summary>
		/// <value>The SQL fields add on.</value>
		protected virtual string SqlFieldsAddOn {
			// Null by default. A non-empty value is appended after the map columns, which
			// CompletePushMessage does not index.
			get
			{
				return null;
			}
		}

		/// <summary>
		/// La clef SQL de la table. Si la SqlPrimaryKeyParam est renseignée, cette valeur sera ignorée. Par défaut, "no_" + TableName.
		/// </summary>
		public virtual string SQLPrimaryKey { get { return
					"no_" + TableName; } }

		/// <summary>
		/// Alias donné à la table dans les jointures et sélections SQL.
		/// </summary>
		public readonly string TableAlias = "";

		/// <summary>
		/// Order matters. It sets the SELECT column order and the element order, and the first map
		/// gives both the merge key and the id recorded for each row.
		/// </summary>
		protected garvarenPusherMap[] _Maps;

		/// <summary>
		/// La table SQL. Le SqlPrimaryKey par défaut est "no_" + TableName
		/// </summary>
		public garvarenPusher(string garvarenName, string TableName, string Alias, int Limit, string HumanName)
		{
			LimitTip = Limit;
			this.garvarenName = garvarenName;
			this.TableName = TableName;
			TableAlias = Alias;
			this.HumanName = HumanName;
		}

		/// <summary>
		/// Human (aka "user friendly") pusher name
		/// </summary>
		public readonly string HumanName;

		/// <summary>
		/// Identifies the pusher by its element name.
		/// </summary>
		public string ID
		{
			get
			{
				return garvarenName;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Complétera les jointures, si nécessaire, de la requête SQL standard.
		/// </summary>
		protected virtual void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
		{ }

		/// <summary>
		/// Complétera la conditions Where de la requête SQL standard (commencer par AND ... WHERE) et retourne TRUE si complété.
		/// </summary>
		protected virtual bool ComputeAdditionalGetDataWhere(StringBuilder StringToComplete, garvarenSite Config)
		{ return false; }

		/// <summary>
		/// Produira une condition booléenne indiquant si les conditions de la requête produites automatiquement par l'alias sont suffisantes pour détecter un enregistrement supprimé.
		/// </summary>
		protected virtual void DeleteDetector(StringBuilder StringToComplete, garvarenSite Config)
		{
			// Appended right after GetRevField's trailing ", ", so it becomes the third column.
			// CompletePushMessage negates it, so a row yielding false is sent as trashed. The
			// default "true" keeps every row live.
			StringToComplete.Append("true");
		}

		/// <summary>
		/// Récupérez le champ t_lastmodif et le champ clef du pusher. Si aggr != null, t_lastmodif sera transformé en MAX(t_lastmodif).
		/// </summary>
		protected string GetRevField(string alias = null, string pkid = null, string aggr = null)
		{
			// Returns the first two columns, with a trailing ", ". Without dependencies it gives
			// e.g. "t.t_lastmodif, t.no_collection, ", and aggr is ignored. With dependencies the
			// date becomes GREATEST over all t_lastmodif columns, and aggr wraps both terms, e.g.
			// "MAX(GREATEST(...)), MAX(artc.no_article), ".
			if (alias == null) alias = TableAlias;
			if (pkid == null) pkid = SQLPrimaryKey;
			// Turns a non-empty alias into a prefix, so an empty alias gives bare column names.
			if (alias != "") alias += ".";

			var deps = Dependencies;

			if(deps == null || deps.Length == 0)
			{
				return string.Format("{0}t_lastmodif, {0}{1}, ", alias, pkid);
			}
			else
			{
				var SB = new StringBuilder();
				SB.Append("GREATEST(");
				SB.Append(alias + "t_lastmodif");
				
				foreach(var dep in deps)
				{
					SB.Append(", ");
					SB.Append(dep.alias + ".t_lastmodif");
				}
				
				SB.Append(")");
				
				var greatest = SB.ToString();

				if (aggr != null)
				{
					return string.Format("{3}({0}), {3}({1}{2}), ", greatest, alias, pkid, aggr);
				}
				else
					return string.Format("{0}, {1}{2}, ", greatest, alias, pkid);
			}
		}

		/// <summary>
		/// Obtenez le prédicat pour relever les entités ayant été modifiés après une certaine datetime et no_pk. Renvoie un string de type
		/// XXX t_lastmodif > '{0}' OR (XXX t_lastmodif = '{0}' AND XYYY no_pk > '{1}') XXX
		/// Convient pour les requêtes select, comme delete.
		/// </summary>
		protected string GetTLastModif(string alias = null, string pkid = null)
		{
			// Passing "{0}" and "{1}" as format arguments leaves those placeholders in the output
			// for a later string.Format with the start revision's date and id. Example for alias t
			// and key no_collection: "(t.t_lastmodif > '{0}' OR (t.t_lastmodif = '{0}' AND
			// t.no_collection > '{1}'))". Rows strictly after the (date, key) pair match.
			if (alias == null) alias = TableAlias;
			if (pkid == null) pkid = SQLPrimaryKey;
			if (alias != "") alias += ".";
			var deps = Dependencies;

			if (deps == null || deps.Length == 0)
			{
				return string.Format("({0}t_lastmodif > '{1}' OR ({0}t_lastmodif = '{1}' AND {0}{2} > '{3}'))",
					alias, "{0}", pkid, "{1}");
			}
			else
			{
				string oExp = alias + "t_lastmodif";

				// Builds the latest date as nested CASE expressions, one per dependency, wrapping
				// the previous result. With deps a then b it gives CASE WHEN (b.t_lastmodif > CASE
				// WHEN (a.t_lastmodif > x.t_lastmodif) ... END) ...
				foreach (var item in deps)
				{
					string expression = item.alias + ".t_lastmodif";

					oExp = "CASE WHEN (" + expression + " > " + oExp + ") THEN " + expression + " ELSE " + oExp + " END";
				}

				return string.Format("({0} > '{2}' OR ({0} = '{2}' AND {1}{3} > '{4}'))",
					oExp, alias, "{0}", pkid, "{1}");
			}
		}

		/// <summary>
		/// Produit un Order By atlernatif en tenant compte des dépendances.
		/// </summary>
		protected string GetOrderBy(string alias = null, string pkid = null, string aggr = null)
		{
			// Orders by the same date and key as GetTLastModif. The last row of a page is then the
			// greatest pair, and the next predicate resumes right after it.
			if (alias == null) alias = TableAlias;
			if (pkid == null) pkid = SQLPrimaryKey;
			if (alias != "") alias += ".";

			var deps = Dependencies;

			if (deps == null || deps.Length == 0)
			{
				if(aggr == null)
					return string.Format("ORDER BY {0}t_lastmodif ASC, {0}{1} ASC", alias, pkid);
				else
					return string.Format("ORDER BY {2}({0}t_lastmodif) ASC, {2}({0}{1}) ASC", alias, pkid, aggr);
			}
			else
			{
				string oExp = alias + "t_lastmodif";

				foreach (var item in deps)
				{
					string expression = item.alias + ".t_lastmodif";

					oExp = "CASE WHEN (" + expression + " > " + oExp + ") THEN " + expression + " ELSE " + oExp + " END";
				}

				if (aggr == null)
					return string.Format("ORDER BY {0} ASC, {1}{2} ASC", oExp, alias, pkid);
				else
					return string.Format("ORDER BY {3}({0}) ASC, {3}({1}{2}) ASC", oExp, alias, pkid, aggr);
			}
		}

		/// <summary>
		/// Calculez la requête à utiliser pour récupérer les données REV :
		/// - {0} : startRev.ToString()
		/// - {1} : worstRev.ToString()
		/// La requête doit produire des colonnes dans l'ordre du REV, et dans l'ordre et le nombre des maps.
		/// </summary>
		public virtual string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
		{
			// The column order is revision date, key, liveness flag, map columns, then the
			// optional add-on. CompletePushMessage depends on this exact order.
			var SB = new StringBuilder();
			SB.Append("SELECT ");
			
			SB.Append(GetRevField());

			DeleteDetector(SB, Config);

			foreach (var map in _Maps)
			{
				SB.Append(", ");
				map.CompleteStringBuilder(SB);
			}

			string aoT = SqlFieldsAddOn;
			if(aoT != null && aoT != "")
			{
				SB.Append(", ");
				SB.Append(aoT);
			}

			SB.Append(" FROM ");
			SB.Append(TableName);
			// The table is always aliased t here. References built from TableAlias and map
			// prefixes resolve against this table only when they use t.
			SB.Append(" AS t ");

			ComputeAdditionalGetDataQueryJoins(SB, Config);

			// WHERE is always written. A true return from ComputeAdditionalGetDataWhere means a
			// condition was added, so AND joins it to the type-specific predicate.
			SB.Append(" WHERE ");

			if (ComputeAdditionalGetDataWhere(SB, Config))
				SB.Append(" AND ");

			switch (TypeQuery)
			{
				// Leaves {0} for the caller to fill with the id list.
				case IPSIOQueryType.ID:
					SB.Append(GARVARENMergeKey);
					SB.Append(" IN ({0}) ");
					break;
				// Leaves {0} and {1} for the start revision and pages with LIMIT LimitTip. For
				// collections this gives "... WHERE (t.t_lastmodif > '{0}' OR ...) ORDER BY
				// t.t_lastmodif ASC, t.no_collection ASC LIMIT 100".
				case IPSIOQueryType.REV:
					SB.Append(GetTLastModif());
					SB.Append(" ");
					SB.Append(GetOrderBy());
					SB.Append(" LIMIT ");
					SB.Append(LimitTip);
					break;
				// Any query type other than ID or REV is rejected.
				default:
					throw new ArgumentException();
			}
			return SB.ToString();
		}

		/// <summary>
		/// Effectue la conversion de l'état du pusher à une révision donnée. Retourne true si des éléments sont envoyés.
		/// </summary>
		public bool CompletePushMessageWithRev(ContexteReplicateur ctx, PushMessage Message, garvarenSite Config, garvarenRevision startRev)
		{

			List<string> ignoredList;

			// Fills {0} with the start revision's date, {1} with its id and {2} with the site
			// number.
			string ackQuery = string.Format(Config.GetPusherQuery(this, IPSIOQueryType.REV), startRev.SQLDate, startRev.Id, Config.NoSiSite);

			var dt = new StringBuilder();

			var nextRev = CompletePushMessage(ctx, dt, Config, ackQuery, false, out ignoredList);

			// The out list holds the ids of rows emitted. When it is empty, nothing changed after
			// startRev, so the message and its revision stay untouched and false is returned.
			// Otherwise the revision moves to the last row read, e.g. the 50th row of a full page.
			if (ignoredList.Count > 0)
			{
				Message.ChangeRevision(nextRev);
				Message.Append(dt);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Fetches specific ids. The revision is set to Empty because nothing is paged here.
		/// </summary>
		public void CompletePushMessageWithIds(ContexteReplicateur ctx, PushMessage Message, garvarenSite Config, string[] SpecificIds)
		{
//          Quand l'Action est correctement défini, la prochaine révision ne servira pas.
			Message.ChangeRevision(garvarenRevision.Empty);

			List<string>  ignoredList;

			string defPkQuery = Config.GetPusherQuery(this, IPSIOQueryType.ID);

			// The two list builders are chosen by whether the merge key is a parenthesised
			// expression. Both calls fill {1} and {2} with the site number.
			if (GARVARENMergeKey.StartsWith("("))
			{
				defPkQuery = string.Format(defPkQuery, StringSQL.GenerationINCote(SpecificIds), Config.NoSiSite, Config.NoSiSite);
			}
			else
				defPkQuery = string.Format(defPkQuery, StringSQL.GenerationIN(SpecificIds), Config.NoSiSite, Config.NoSiSite);

			var dt = new StringBuilder();

			CompletePushMessage(ctx, dt, Config, defPkQuery, true, out  ignoredList);

			// The rows are appended before the missing-id check, so on a throw the message already
			// holds the rows that were found.
			Message.Append(dt);

			// Compares the requested ids with the first-map values emitted, by string equality.
			// Duplicates in the request only inflate the count. For example, requesting
			// "5","7","7" and getting "5","7" passes the count test, but leaves no unknown id, so
			// nothing is thrown.
			if(SpecificIds.Length > ignoredList.Count)
			{
				var unk = new List<string>();

				foreach (var unknown in SpecificIds)
				{
					if (!ignoredList.Contains(unknown) && !unk.Contains(unknown))
					{
						unk.Add(unknown);
					} 
				}
				
				if (unk.Count > 0)
					throw new Exception(LoadPack.StringFormat("Les éléments de {0} suivants ont été demandés par le site mais restent introuvables ou inéligibles à l'envoi : {1}",
						HumanName.ToLower(),
						StringSQL.GenerationIN(unk)));
			}
		}

		/// <summary>
		/// Number of leading maps written for a trashed row, normally just the key.
		/// </summary>
		protected virtual int GetPKNb()
		{
			return 1;
		}

		protected virtual void OnBeforeDataQuery() { }

		/// <summary>
		/// Called after a row's map elements and before its closing tag, so a subclass can append
		/// more children.
		/// </summary>
		protected virtual void OnCompletePushEntityMessage(TemplateObjet.ProgressTraitment PushPreparationTraitment, StringBuilder Message, garvarenSite Config, SQLReaderResult sqlDataResult)
		{ }

		/// <summary>
		/// A compléter dans les implémentations pour générer un message de type PushMessage.
		/// A renvoyer pour alimenter une réponse type revisionResponse (format REV).
		/// </summary>
		public virtual garvarenRevision CompletePushMessage(ContexteReplicateur ctx, StringBuilder Message, garvarenSite Config, string Query, bool directID, out List<string> UpdatedIds)
		{
			// Reads rows in the fixed column order and appends one element per row to Message. It
			// returns the revision of the last row read, or Empty if none. The out list receives
			// each row's first map value.
			var updatedIds = new List<string>();

			garvarenRevision lastRev = garvarenRevision.Empty;
			// Lit les données des enregistrements des scénario modifiés (à partir de la révision 'LastRevision').
			try
			{
				OnBeforeDataQuery();

				var sqlReader = new SQLDirectReader(ctx.SqlConnection, Query);

				// The handler is only registered here; it runs during Execute below.
				sqlReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
				{
					int pkNbs = GetPKNb();
					// Ajoute les enregistrements au message.
					while (SqlDataResult.DataReader.Read())
					{
						int i = 0;
						// Column 0 is the date and column 1 the key read as a string. lastRev is
						// overwritten on each row, so it ends at the last row in result order.
						lastRev = new garvarenRevision(SqlDataResult.DataReader.GetDateTime(i++), SqlDataResult.DataReader.GetString(i++));

						// Column 2 is the liveness flag; false marks the row as trashed.
						bool isTrashed = !SqlDataResult.DataReader.GetBoolean(i++);

						// A fetch by explicit ids must never return a trashed row. Column i, the
						// first map value, names it in the exception.
						if (directID & isTrashed)
						{
							throw new MustNotPushException(TableName, SqlDataResult.DataReader.GetString(i));
						}
						
						Message.Append("<");
						Message.Append(garvarenName);
						if(isTrashed)
						{
							Message.Append(" trash=\"1\"");
						}
						Message.Append(">");

						bool isFirstPkValue = true;
						int pkIndex = 0;

						// Each map advances i by the columns it consumed: one for plain and photo
						// maps, and the length of SqlFieldsName for fallback maps.
						foreach (var map in _Maps)
						{
							pkIndex++;

							Message.Append("<");
							Message.Append(map.GARVARENName);
							Message.Append(">");
							string result = null;

							if(map.isPhoto) 
							{
								// The photo column holds the id as text. If no stream is found,
								// the element is left empty.
								result = SqlDataResult.DataReader.GetString(i++);
								try
								{
									using (var pStream = MetierSequencePhoto.GetPhotoStream(ctx, Convert.ToInt64(result), PhotoSize.DbValue))
									{
										if (pStream != null)
										{
											using (MemoryStream mem = new MemoryStream())
											{
												ctx.ProgressTraitment.Copy(pStream, mem);

												mem.Seek(0, SeekOrigin.Begin);

												string photoBase64 = Convert.ToBase64String(mem.ToArray());

												if (photoBase64 != null)
												{
													Message.Append(photoBase64);
												}
											}
										}
									}
								}
								catch
								{
									throw;
								}
							}
							else if (map.SqlFieldsName == null)
							{
								// Strings are trimmed, dates are read back as the provider's text,
								// and other types use invariant culture, so 12.5 is written as
								// "12.5" and not "12,5". HtmlEncode keeps characters such as < and
								// & from breaking the markup. A null value is written as the
								// literal "(DBNULL)".
								var t = SqlDataResult.DataReader.GetValue(i);
								if (t != null && !(t is System.DBNull))
								{
									if (t is string)
									{
										result = ((string)t).Trim();
									}
									else if (t is DateTime)
									{
										result = SqlDataResult.DataReader.GetString(i);
									}
									else
									{
										result = Convert.ToString(t, CultureInfo.InvariantCulture);
									}
									Message.Append(HttpUtility.HtmlEncode(result));
								}
								else
									Message.Append("(DBNULL)");

								// Advances past this map's column even on null, keeping later maps
								// aligned.
								i++;
							}
							else
							{
								// The first non-null, non-empty value wins, and the remaining
								// columns are still skipped. For libelle, NULL in si.libelle and
								// "Robes" in t.libelle give "Robes". If every value is an empty
								// string or null after an empty one, an empty element is written,
								// not "(DBNULL)".
								bool isNullCheck = true;

								foreach (string fieldName in map.SqlFieldsName)
								{
									if (isNullCheck)
									{
										var t = SqlDataResult.DataReader.GetValue(i);

										if (t != null && !(t is System.DBNull))
										{
											if (t is string)
											{
												result = ((string)t).Trim();
											}
											else if (t is DateTime)
											{
												result = SqlDataResult.DataReader.GetString(i);
											}
											else
											{
												result = Convert.ToString(t, CultureInfo.InvariantCulture);
											}

											if (result != "")
											{
												isNullCheck = false;
											}
										}
									}
									i++;
								}

								if (result != null)
								{
									Message.Append(HttpUtility.HtmlEncode(result));
								}
								else
									Message.Append("(DBNULL)");
							}
							Message.Append("</");
							Message.Append(map.GARVARENName);
							Message.Append(">");

							// The first map's value identifies the row to the callers.
							if (isFirstPkValue)
							{
								updatedIds.Add(result);
								isFirstPkValue = false;
							}

							// A trashed row only carries its key elements. With GetPKNb 2 the loop
							// stops after the second map.
							if (isTrashed && pkIndex >= pkNbs)
								break;
						}

						OnCompletePushEntityMessage(ctx.ProgressTraitment, Message, Config, SqlDataResult);

						Message.Append("</");
						Message.Append(garvarenName);
						Message.Append(">");
					}
				};

				// Runs the query and calls the handler for the result.
				sqlReader.Execute(ctx.ProgressTraitment);
			}
			catch (Exception ErrorQuery)
			{
				// When an exception raised inside the handler comes back as an inner exception, it
				// is rethrown unwrapped. Callers can then catch MustNotPushException by type.
				if (ErrorQuery.InnerException is MustNotPushException)
				{
					throw ErrorQuery.InnerException;
				}
				else
					throw;
			}
			// The out list is only set when the read succeeds.
			UpdatedIds = updatedIds;
			return lastRev;
		}
		#endregion
	}

	/// <summary>
	/// Sends one aggregated row per article key. Stock, reservations and price are combined over
	/// that article's rows in all stores. Changes in the site publication, critmod or modele rows
	/// also move the revision.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherArticle : garvarenPusher
	{
		public garvarenPusherArticle() : base("article", "article", "art", 500, LoadPack.PseudoTranslate("Articles"))
		{
			_Dependencies = new Dependency[]
			{
				new Dependency("sic", "no_critmod"),
				new Dependency("c", "no_critmod"),
				new Dependency("m", "no_modele")
			};

			PerformKeepOnly = false;

			// Eight maps, matching the custom SELECT columns after the revision columns and the
			// literal true. pv_normal reads the pvuttc column alias.
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("art.no_critmod"),
				garvarenPusherMap.Create("art.no_libtaille"),
				garvarenPusherMap.Create("stock_imm"),
				garvarenPusherMap.Create("stock_diff"),
				garvarenPusherMap.Create("pv_normal", "pvuttc"),
				garvarenPusherMap.Create("stock_resa"),
				garvarenPusherMap.Create("ean13"),
				garvarenPusherMap.Create("ean_polaris"),
			};
		}

		/// <summary>
		/// The columns are MAX(GREATEST of four t_lastmodif)), MAX(artc.no_article), true,
		/// no_critmod, no_libtaille, stock_imm, stock_diff, pvuttc, stock_resa, ean13 and
		/// ean_polaris, in the order of the maps.
		/// </summary>
		public override string ComputeGetDataQuery(garvarenSite Config, IPSIOQueryType TypeQuery)
		{

			var SB = new StringBuilder();
			SB.Append("SELECT ");
			SB.Append(GetRevField("artc", "no_article", "MAX"));
			// A literal true liveness flag, so article rows are never sent as trashed.
			SB.Append("true");
			SB.Append(", artc.no_critmod, artc.no_libtaille, ");
			// Adds stock only from store rows in the configured list. For example stock 3 in a
			// store of the immediate list and 2 in a store of the deferred list give stock_imm 3
			// and stock_diff 2. The lists are inserted into the SQL as given.
			SB.Append("SUM(CASE WHEN art.no_magasin IN (");
			SB.Append(Config.NoMagasinsStockImm);
			SB.Append(") THEN art.stock ELSE 0 END) AS stock_imm, ");
			SB.Append("SUM(CASE WHEN art.no_magasin IN (");
			SB.Append(Config.NoMagasinsStockDiff);
			SB.Append(") THEN art.stock ELSE 0 END) AS stock_diff, ");

			// Price is the configured store's pva when that row exists. Otherwise it is the lowest
			// pva among the price stores.
			SB.Append("COALESCE(");
			SB.AppendFormat("(SELECT prix1.pva FROM article AS prix1 WHERE prix1.no_magasin = '{0}' AND prix1.no_critmod = artc.no_critmod AND prix1.no_libtaille = artc.no_libtaille)", Config.NoMagasin);
			SB.Append(", ");
			SB.AppendFormat("(SELECT MIN(prix2.pva) FROM article AS prix2 WHERE prix2.no_magasin IN ({0}) AND prix2.no_critmod = artc.no_critmod AND prix2.no_libtaille = artc.no_libtaille)", Config.NoMagasinsPV);
			SB.Append(") AS pvuttc, ");

			// COALESCE turns an article with no reservation into 0.
			SB.Append("COALESCE(SUM(resa.qte), 0) AS stock_resa,");
			// Each EAN column takes the smallest trimmed code of one code type: type 1 for ean13,
			// type 0 for ean_polaris.
			SB.Append("(SELECT MIN(TRIM(_ean.code))::varchar FROM critcode AS _cc LEFT JOIN code AS _ean ON (_ean.no_code = _cc.no_code) WHERE _ean.type = 1 AND _cc.no_critmod = artc.no_critmod AND _cc.no_libtaille = artc.no_libtaille) AS ean13,");
			SB.Append("(SELECT MIN(TRIM(_ean.code))::varchar FROM critcode AS _cc LEFT JOIN code AS _ean ON (_ean.no_code = _cc.no_code) WHERE _ean.type = 0 AND _cc.no_critmod = artc.no_critmod AND _cc.no_libtaille = artc.no_libtaille) AS ean_polaris");
			SB.Append(" FROM article AS artc ");

			// Self-join giving one row per store for the same critmod and size, so the SUMs
			// aggregate over stores.
			SB.Append(" LEFT JOIN article AS art ON (art.no_critmod = artc.no_critmod AND art.no_libtaille = artc.no_libtaille)");
			SB.Append(" LEFT JOIN si_critmod AS sic ON (sic.no_critmod = artc.no_critmod AND sic.no_si_site = " + Config.NoSiSite + ")");
			SB.Append(" LEFT JOIN critmod AS c ON (c.no_critmod = artc.no_critmod)");
			SB.Append(" LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)");

			//Cacluler les quantités réservées
			SB.Append(" LEFT JOIN ");
			// Outstanding quantity per article is ordered minus shipped minus cancelled. It counts
			// orders in either store list, with type 1 or 2, or type 0 from another site, not in
			// state 40, and not cancelled before today.
			SB.Append("(SELECT no_article, SUM(qte_cde - qte_exp - qte_annul) AS qte FROM si_detcdecli LEFT JOIN si_ligcdecli USING (no_si_ligcdecli) LEFT JOIN si_entcdecli AS le USING (no_si_entcdecli) WHERE ");
			SB.Append("(le.no_magasin IN (");
			SB.Append(Config.NoMagasinsStockImm);
			SB.Append(") OR le.no_magasin IN (");
			SB.Append(Config.NoMagasinsStockDiff);
			SB.Append(")) AND (le.typecommande IN (1, 2) OR (le.typecommande = 0 AND le.no_si_site <> " + Config.NoSiSite + ")) AND le.etat <> 40 AND (le.date_annulation IS NULL OR le.date_annulation > CURRENT_DATE) GROUP BY no_article)");
			SB.Append(" AS resa ON (resa.no_article = art.no_article) ");


			//Where
			SB.Append("WHERE art.quarantaine = 0 AND artc.quarantaine = 0 AND m.quarantaine = 0 AND c.quarantaine = 0 AND sic.published > 0 ");
			//Qui possède des prix.
			SB.AppendFormat("AND COALESCE((SELECT prix1.pva FROM article AS prix1 WHERE prix1.no_magasin = '{0}' AND prix1.no_critmod = artc.no_critmod AND prix1.no_libtaille = artc.no_libtaille), (SELECT MIN(prix2.pva) FROM article AS prix2 WHERE prix2.no_magasin IN ({1}) AND prix2.no_critmod = art.no_critmod AND prix2.no_libtaille = art.no_libtaille)) > 0", Config.NoMagasin, Config.NoMagasinsPV);

			// Before this point the rows are limited to non-quarantined article, critmod and
			// modele rows, published on this site, with a price above zero. REV filters on artc
			// dates before grouping and orders by the MAX aggregates, in pages of 500.
			switch (TypeQuery)
			{
				case IPSIOQueryType.ID:
					SB.Append(" AND artc.no_article IN ({0}) ");
					SB.Append("GROUP BY artc.no_article, artc.no_critmod, artc.no_libtaille ");
					break;
				case IPSIOQueryType.REV:
					SB.Append(" AND ");
					SB.Append(GetTLastModif("artc", "no_article"));
					SB.Append(" ");
					SB.Append("GROUP BY artc.no_article, artc.no_critmod, artc.no_libtaille ");
					SB.Append(GetOrderBy("artc", "no_article", "MAX"));
					SB.Append(" LIMIT ");
					SB.Append(LimitTip);
					break;
				default:
					throw new ArgumentException();
			}
			return SB.ToString();
		}

		/// <summary>
		/// The two leading maps, critmod and size, form the article key.
		/// </summary>
		protected override int GetPKNb()
		{
			return 2;
		}

		protected override void OnBeforeDataQuery()
		{
			base.OnBeforeDataQuery();
		}
	}

	/// <summary>
	/// Maps for categorie1, read from the t and si aliases. libelle prefers si.libelle and falls
	/// back to t.libelle, and smart_url gives an empty string instead of null.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherCategorie1 : garvarenPusherSiTable
	{
		public garvarenPusherCategorie1() : base("categorie1", "categorie1", "t", 50, LoadPack.PseudoTranslate("Catégories n°1"))
		{
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("t.no_categorie1"),
				garvarenPusherMap.Create("libelle", "si.libelle", "t.libelle"),
				garvarenPusherMap.Create("si.no_sequencephoto"),
				garvarenPusherMap.Create("si.description"),
				garvarenPusherMap.Create("smart_url", "COALESCE(si.smart_url, '')"),
				garvarenPusherMap.Create("si.summary"),
			};
		}
	}

	/// <summary>
	/// Same map pattern as categorie1, applied to categorie2.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherCategorie2 : garvarenPusherSiTable
	{
		public garvarenPusherCategorie2() : base("categorie2", "categorie2", "t", 50, LoadPack.PseudoTranslate("Catégories n°2"))
		{
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("t.no_categorie2"),
				garvarenPusherMap.Create("libelle", "si.libelle", "t.libelle"),
				garvarenPusherMap.Create("si.no_sequencephoto"),
				garvarenPusherMap.Create("si.description"),
				garvarenPusherMap.Create("smart_url", "COALESCE(si.smart_url, '')"),
				garvarenPusherMap.Create("si.summary"),
			};
		}
	}

	/// <summary>
	/// Same map pattern as categorie1, applied to categorie3.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherCategorie3 : garvarenPusherSiTable
	{
		public garvarenPusherCategorie3() : base("categorie3", "categorie3", "t", 50, LoadPack.PseudoTranslate("Catégories n°3"))
		{
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("t.no_categorie3"),
				garvarenPusherMap.Create("libelle", "si.libelle", "t.libelle"),
				garvarenPusherMap.Create("si.no_sequencephoto"),
				garvarenPusherMap.Create("si.description"),
				garvarenPusherMap.Create("smart_url", "COALESCE(si.smart_url, '')"),
				garvarenPusherMap.Create("si.summary"),
			};
		}
	}

	/// <summary>
	/// Same map pattern as categorie1, applied to categorie4.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherCategorie4 : garvarenPusherSiTable
	{
		public garvarenPusherCategorie4() : base("categorie4", "categorie4", "t", 50, LoadPack.PseudoTranslate("Catégories n°4"))
		{
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("t.no_categorie4"),
				garvarenPusherMap.Create("libelle", "si.libelle", "t.libelle"),
				garvarenPusherMap.Create("si.no_sequencephoto"),
				garvarenPusherMap.Create("si.description"),
				garvarenPusherMap.Create("smart_url", "COALESCE(si.smart_url, '')"),
				garvarenPusherMap.Create("si.summary"),
			};
		}
	}

	/// <summary>
	/// Uses the base query unchanged, with no dependencies. It selects t.t_lastmodif,
	/// t.no_collection, true, t.no_collection and t.libelle from collection AS t, in pages of 100,
	/// with merge key t.no_collection.
	/// </summary>
	[Obsolete]
	internal class garvarenPusherCollection : garvarenPusher
	{
		public garvarenPusherCollection() : base("collection", "collection", "t", 100, LoadPack.PseudoTranslate("Collections"))
		{
			_Maps = new garvarenPusherMap[]
			{
				garvarenPusherMap.Create("t.no_collection"),
				garvarenPusherMap.Create("t.libelle"),
			};
		}
	}
}
