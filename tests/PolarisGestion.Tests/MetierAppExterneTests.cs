/*
 * Checks the PIN pairing of external apps against the database. Apps are saved as pending with a
 * PIN, found through the valid-PIN queries, then authorised on a profile. The first test pairs a
 * new app that names an older one as replaced, and expects the older one to be quarantined. The
 * second ages a pending app's association date and expects its PIN to drop out of both lookups.
 */
using System;
using norroZo.Core;
using RepGestionBase;
using Xunit;

namespace PolarisGestion.Tests
{
	public class MetierAppExterneTests
	{
		/// <summary>
		/// Saves a pending companion app with the given GUID and PIN; remplace carries the GUID of
		/// the app it replaces, empty for none.
		/// </summary>
		private static MetierAppExterne EnAttente(ContexteMetier ctx, string guid, int pin, string remplace = "")
		{
			MetierAppExterne app = new MetierAppExterne();
			app.SetAppExterneInfo(MetierAppExterne.TypeBind.External, MetierAppExterne.TypeApplication.Companion, guid, "Téléphone", pin, "cle-acces", remplace);
			app.Sauvegarde(ctx);
			return app;
		}

		[Fact]
		public void AssocieParPinEtMetEnQuarantaineLAncien()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string ancien = Guid.NewGuid().ToString();
				string nouveau = Guid.NewGuid().ToString().ToUpper();
				// Gives six digits from 100000 to 999998. The old app takes pin + 1 (at most
				// 999999), so only the new app holds pin.
				int pin = new Random().Next(100000, 999999);
				EnAttente(ctx, ancien, pin + 1);
				EnAttente(ctx, nouveau, pin, ancien.ToUpper());
				Assert.Contains(pin, MetierAppExterne.GetValidPINCodes(ctx));

				var trouves = MetierAppExterne.GetValidNoMetierAppExterneWithPINCode(ctx, pin);
				Assert.Single(trouves);
				MetierAppExterne app = MetierAppExterne.LoadFromNo(ctx, trouves[0]);
				app.AutoriseEtSauve(ctx, 12);

				// The GUID was stored upper-case and is read back lower-case, so the test expects
				// the GUID lookup to ignore case.
				MetierAppExterne relu = MetierAppExterne.LoadFromGUID(ctx, nouveau.ToLower());
				Assert.Equal(MetierAppExterne.Status.Bound, relu.GetAppExterneStatus());
				Assert.Equal("12", relu.GetAppExterneNoProfil());
				Assert.Empty(MetierAppExterne.GetValidNoMetierAppExterneWithPINCode(ctx, pin));
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT quarantaine FROM app_externe WHERE guid = '{ancien}'", 0));
			}
		}

		[Fact]
		public void UnPinExpireNEstPasTrouve()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				int pin = new Random().Next(100000, 999999);
				MetierAppExterne app = EnAttente(ctx, Guid.NewGuid().ToString(), pin);
				ctx.SqlQueryScalar<int>($"UPDATE app_externe SET association_date = association_date - interval '6 minute' WHERE no_app_externe = {app.GetAppExterneNo()} RETURNING 0", 0);
				Assert.DoesNotContain(pin, MetierAppExterne.GetValidPINCodes(ctx));
				Assert.Empty(MetierAppExterne.GetValidNoMetierAppExterneWithPINCode(ctx, pin));
			}
		}
	}
}
