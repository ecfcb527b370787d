/*
 * Adds a ContexteMetier extension that gets an application access by number through a cache named
 * "appaccess", created once in the context's cache store. On a miss it calls
 * MetierAppAccess.LoadFromNo under a log entry. The cache is given the app_access, profil,
 * groupe_profils and groupe_profils_composition tables.
 */
using RepGestionBase;

namespace norroZo.Core
{
    public static class MetierAppAccessCache
    {
        public static MetierAppAccess GetCacheApp(this ContexteMetier ctx, long noAppAccess)
        {
            return ctx.CacheStore.GetOrCreate<long, MetierAppAccess>(() =>
            {
                return new USingleCache<long, MetierAppAccess>("appaccess", (c, no_app_access) =>
                {
                    using (c.Logs.Do("Chargement de l'accès applicatif n°{0}", no_app_access))
                        return MetierAppAccess.LoadFromNo(c, no_app_access);
                }, new[] { "app_access", "profil", "groupe_profils", "groupe_profils_composition" });
            }).Fetch(ctx, noAppAccess);
        }
    }
}
