/*
 * Tests MetierAppAccess through its whole life: creation with a PIN, validation of the
 * association, login by guid and secret, the context cache, suspension, quarantine and new
 * association. They also cover the data check and the per-type descriptions read from
 * AppDescriptionAttribute. Each test works on the database reached through a replicator context.
 * This class has no Collection attribute, so xUnit may run it in parallel with the server classes.
 */
using System;
using System.Linq;
using norroZo.Core;
using RepGestionBase;
using Xunit;

namespace PolarisGestion.Tests
{
	public class MetierAppAccessTests
	{
		/// <summary>
		/// Sets title, WebConnect type and profile 12, then opens an association; validite is
		/// passed through unchanged and a negative value gives an already expired PIN.
		/// </summary>
		private static MetierAppAccess NouvelAcces(ContexteMetier ctx, out string pin, TimeSpan? validite = null)
		{
			MetierAppAccess app = new MetierAppAccess();
			app.SetAppAccessTitle("Tablette du magasin");
			app.SetAppAccessTypeApplication(AppType.WebConnect);
			app.SetAppAccessNoProfil(12);
			pin = app.NewAssociation(ctx, validite);
			return app;
		}

		[Fact]
		public void CreeUnAccesAvecUnPinUnique()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string pin;
				NouvelAcces(ctx, out pin);
				// The PIN is six digits, and the database stores it as an integer.
				Assert.Matches("^[0-9]{6}$", pin);
				Assert.Equal(1, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM app_access WHERE pin_code = {int.Parse(pin)}", 0));

				// The replicator number is passed as a string to find the access by PIN.
				MetierAppAccess relu = MetierAppAccess.LoadFromPinCode(ctx, ctx.NoReplicateur.ToString(), int.Parse(pin));
				Assert.Equal("Tablette du magasin", relu.GetAppAccessTitle());
				Assert.Equal(MetierAppStatus.EnCoursAssociation, relu.GetAppAccessStatus());
				// With no validity given, the PIN stays valid for more than 47 hours.
				Assert.True(relu.GetAppAccessPinValidity() > DateTime.Now.AddHours(47));
			}
		}

		[Fact]
		public void ValideLAssociationEtNeGardeQueLEmpreinteDuSecret()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string pin;
				NouvelAcces(ctx, out pin);
				MetierAppAccess app = MetierAppAccess.LoadFromPinCode(ctx, ctx.NoReplicateur.ToString(), int.Parse(pin));
				// ValidateAssociation returns guid, shared key and secret together.
				var (guid, sharedkey, secret) = app.ValidateAssociation(ctx);

				// The shared key is the Base64 of 32 bytes.
				Assert.Equal(32, Convert.FromBase64String(sharedkey).Length);
				// No row holds the secret as returned, so the column keeps something other than
				// its plain value.
				Assert.Equal(0, ctx.SqlQueryScalar<int>($"SELECT COUNT(*) FROM app_access WHERE app_secret = '{secret}'", -1));
				// Once validated, the PIN no longer finds the access.
				Assert.Null(MetierAppAccess.LoadFromPinCode(ctx, ctx.NoReplicateur.ToString(), int.Parse(pin)));
				var reponse = new MetierAppAccess.AppIdResponse { Guid = guid, Secret = secret, SharedKey = sharedkey };
				// The API key is guid and secret joined by "/".
				Assert.Equal(guid + "/" + secret, reponse.GetApiKey());
				Assert.Equal(MetierAppStatus.Active, MetierAppAccess.LoadFromGuid(ctx, guid).GetAppAccessStatus());

				string pinExpire;
				// A validity of minus one minute expires at once, so loading by that PIN gives
				// null.
				NouvelAcces(ctx, out pinExpire, TimeSpan.FromMinutes(-1));
				Assert.Null(MetierAppAccess.LoadFromPinCode(ctx, ctx.NoReplicateur.ToString(), int.Parse(pinExpire)));
			}
		}

		[Fact]
		public void AuthentifieParGuidEtSecretEtSuitLeCache()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string pin;
				MetierAppAccess app = NouvelAcces(ctx, out pin);
				var (guid, sharedkey, secret) = app.ValidateAssociation(ctx);

				MetierAppAccess authentifie = MetierAppAccess.LoadFromGuidAndSecret(ctx, guid, secret);
				Assert.Equal(app.GetAppAccessNo(), authentifie.GetAppAccessNo());
				Assert.True(authentifie.CheckSecret(secret));
				// A secret with one extra character is refused and returns null rather than
				// throwing.
				Assert.Null(MetierAppAccess.LoadFromGuidAndSecret(ctx, guid, secret + "x"));

				MetierAppAccess enCache = ctx.GetCacheApp(app.GetAppAccessNo());
				// Two lookups by the same number give the same instance.
				Assert.Same(enCache, ctx.GetCacheApp(app.GetAppAccessNo()));
				Assert.Equal(MetierAppStatus.Active, enCache.GetAppAccessStatus());

				authentifie.SetAppAccessSuspended(true);
				authentifie.Sauvegarde(ctx);
				// After the save, the cache reports Suspendue, so saving does not leave the
				// earlier Active status cached.
				Assert.Equal(MetierAppStatus.Suspendue, ctx.GetCacheApp(app.GetAppAccessNo()).GetAppAccessStatus());
			}
		}

		[Fact]
		public void SuspendMetEnQuarantaineEtReassocie()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				string pin;
				MetierAppAccess app = NouvelAcces(ctx, out pin);
				var (guid, sharedkey, secret) = app.ValidateAssociation(ctx);

				// Quarantine also makes the status Suspendue and stops login by guid and secret.
				app.SetAppAccessQuarantaine(true);
				app.Sauvegarde(ctx);
				Assert.Equal(MetierAppStatus.Suspendue, MetierAppAccess.LoadFromNo(ctx, app.GetAppAccessNo()).GetAppAccessStatus());
				Assert.Null(MetierAppAccess.LoadFromGuidAndSecret(ctx, guid, secret));

				// A new association keeps the access number, returns to EnCoursAssociation and
				// clears the shared key.
				string nouveauPin = app.NewAssociation(ctx);
				MetierAppAccess relu = MetierAppAccess.LoadFromPinCode(ctx, ctx.NoReplicateur.ToString(), int.Parse(nouveauPin));
				Assert.Equal(app.GetAppAccessNo(), relu.GetAppAccessNo());
				Assert.Equal(MetierAppStatus.EnCoursAssociation, relu.GetAppAccessStatus());
				Assert.Null(relu.GetAppAccessSharedKey());
			}
		}

		[Fact]
		public void RefuseUnAccesSansTitreOuSansProfil()
		{
			using (ContexteReplicateur ctx = Base.Contexte())
			{
				MetierAppAccess app = new MetierAppAccess();
				app.SetAppAccessTypeApplication(AppType.PolarisPlus);
				// With neither title nor profile, ListCheckData gives the codes 3 then 1, and
				// opening an association throws.
				Assert.Equal(new[] { 3, 1 }, app.ListCheckData(ctx).ToArray());
				Assert.ThrowsAny<Exception>(() => app.NewAssociation(ctx));

				app.SetAppAccessTypeApplication(AppType.WebConnect);
				app.SetAppAccessTitle("Site");
				Assert.Empty(app.ListCheckData(ctx));
				// The profile number was never set here, yet reads 16384 once the type is
				// WebConnect.
				Assert.Equal(16384, app.GetAppAccessNoProfil());
			}
		}

		[Fact]
		public void DecritLesTypesDApplication()
		{
			AppDescriptionAttribute plus = MetierAppAccess.GetAppInfo(AppType.PolarisPlus);
			Assert.Equal("Polaris +", plus.Title);
			Assert.True(plus.UseProfil);
			Assert.Equal(new[] { "PolarisPlus" }, plus.WebApiGranted.ToArray());
			Assert.Equal(IOLicence.IOLicenceOptions.Stock | IOLicence.IOLicenceOptions.SingleStock, MetierAppAccess.GetAppInfo(AppType.WebCatalog).Licence);
			// An unknown type value gives an attribute with a null Title, not a null attribute.
			Assert.Null(MetierAppAccess.GetAppInfo((AppType)99).Title);
		}
	}
}
