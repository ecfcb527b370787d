using System;
using System.Data;
using RepGestionBase;
using RepMetier;

namespace ralrifen_Ventes
{
	/// <summary>
	/// Un bon (bon) : avoir, bon de réduction, bon de carte de fidélité ; ses impressions sur ticket sont comptées (NF525).
	/// </summary>
	public class MetierBon : MetierObjetSynchro
	{
		private TClassTable _Bon;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Bon = new TClassTable(Parent, new TRefTable("bon"), ContexteCMetier);
			return new TClassTable[] { _Bon };
		}

		/// <summary>
		/// Le bon de ce numéro ; null s'il n'existe pas.
		/// </summary>
		public static MetierBon LoadFromBon(ContexteMetier ctx, long noBon)
		{
			MetierBon bon = new MetierBon();
			bon.Load(ctx, new ChampWhere("bon", "no_bon = " + noBon));
			// A bon with no row stays in creation after Load; that case is returned as null rather
			// than as an empty bon.
			return bon.IsCreation() ? null : bon;
		}

		public long? GetBonNoBon()
		{
			return Numero(_Bon, "no_bon");
		}

		public TypeBon GetBonTypeBon()
		{
			// A missing type reads as 0.
			return (TypeBon)Convert.ToInt32(_Bon["type_bon"] ?? 0);
		}

		/// <summary>Drapeaux du bon : bit 2, bon cadeau.</summary>
		public int GetBonFlag()
		{
			return Convert.ToInt32(_Bon["flag"] ?? 0);
		}

		/// <summary>
		/// Compte une impression du bon sur ticket (bon.nb_impression, NF525).
		/// </summary>
		public void CompteImpression(ContexteMetier ctx)
		{
			using (IDbCommand command = ctx.SqlConnection.CreateCommand())
			{
				// The count is incremented in the base, not from the loaded value, so two prints
				// from different caisses both count. GetBonNoBon().Value throws for a bon with no
				// number.
				command.CommandText = "UPDATE bon SET nb_impression = nb_impression + 1 WHERE no_bon = " + GetBonNoBon().Value;
				command.ExecuteNonQuery();
			}
			// The row changed outside this object, so cached bon data is marked stale.
			ctx.CacheStore.TableChanged("bon");
		}
	}
}
