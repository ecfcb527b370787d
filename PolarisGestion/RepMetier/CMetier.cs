using System;
using System.Collections.Generic;
using System.Data;
using RepCommon.Constantes;
using RepGestionBase;
using TemplateObjet;

namespace RepMetier
{
	/// <summary>
	/// Objet métier fait d'une ou plusieurs lignes de tables (TClassTable) : chargement, contrôle et sauvegarde.
	/// </summary>
	public abstract class CMetier
	{
		private readonly TClassTable[] _Tables;

		/// <summary>La sauvegarde se fait dans une transaction.</summary>
		public bool TransactionClient { get; set; } = true;

		/// <summary>Priorité de réplication des modifications.</summary>
		public RepPriorities RepPriorities { get; set; } = RepPriorities.Medium;

		protected CMetier()
		{
			// Virtual call from the base constructor: a subclass's field initializers have run,
			// its constructor body has not.
			_Tables = NewClass(null, new ContexteCMetier(this));
		}

		protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

		/// <summary>
		/// Codes des erreurs qui empêchent la sauvegarde ; aucune par défaut.
		/// </summary>
		public virtual List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			return new List<int>();
		}

		/// <summary>
		/// L'objet n'a pas encore de ligne en base.
		/// </summary>
		public bool IsCreation()
		{
			// The first table returned by NewClass is the main one, so NewClass must return at
			// least one table.
			return _Tables[0].Creation;
		}

		public void Load(ContexteMetier ctx, ChampWhere where)
		{
			// Only tables named by where.Table are loaded; the others stay to be created.
			foreach (TClassTable table in _Tables)
				if (table.RefTable.Table == where.Table)
					table.Load(ctx.SqlConnection, where.Condition);
		}

		/// <summary>
		/// Contrôle l'objet (ListCheckData), puis insère ou met à jour ses lignes.
		/// </summary>
		public void Sauvegarde(ContexteMetier ctx)
		{
			Sauvegarde(ctx, true);
		}

		/// <summary>
		/// Insère ou met à jour les lignes de l'objet ; avec controle, après l'avoir contrôlé (ListCheckData) : une erreur
		/// empêche alors l'enregistrement. Sans controle, les données enregistrées telles quelles (mise à jour partielle).
		/// </summary>
		public virtual void Sauvegarde(ContexteMetier ctx, bool controle)
		{
			// The check runs before any transaction is opened, so a rejected object writes
			// nothing.
			Controle(ctx, controle);

			IDbTransaction transaction = TransactionClient ? ctx.SqlConnection.BeginTransaction() : null;
			try
			{
				foreach (TClassTable table in _Tables)
					table.Sauvegarde(ctx.SqlConnection, transaction);
				if (transaction != null)
					transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
					transaction.Rollback();
				// Rethrown after rollback; without TransactionClient, rows already written stay
				// written.
				throw;
			}
			// Reached only after success, so a failed save leaves the cache untouched.
			foreach (TClassTable table in _Tables)
				ctx.CacheStore.TableChanged(table.RefTable.Table);
		}

		/// <summary>
		/// Avec controle, lève une exception si l'objet a des erreurs (ListCheckData).
		/// </summary>
		protected void Controle(ContexteMetier ctx, bool controle)
		{
			if (!controle)
				return;
			List<int> erreurs = ListCheckData(ctx);
			if (erreurs.Count > 0)
				throw new LException("Enregistrement impossible de {0} : erreur(s) {1}", GetType().Name, string.Join(", ", erreurs));
		}
	}
}
