using System;
using System.Text;
using IOLicence;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using sydaZo;

namespace sydaZo.IPSIO.garvarenPushers
{
    /// <summary>
    /// Classe qui est aux tables avec internationnalisation ce que garvarenTable est aux tables classiques
    /// </summary>
    [Obsolete]
    internal abstract class garvarenPusherSiTable : garvarenPusher
    {
        /// <summary>
        /// Every subclass gets the si dependency on si_&lt;TableName&gt;, e.g. si_rayon.
        /// </summary>
        public garvarenPusherSiTable(string garvarenName, string TableName, string Alias, int Limit, string HumanName) : base(garvarenName, TableName, Alias, Limit, HumanName)
        {
            _Dependencies = new Dependency[] {
                new garvarenPusher.Dependency("si" , "si_" + TableName) // la table si dépend de la table chapô i18n
            };
        }

        /// <summary>
        /// Replaces the base joins rather than extending them. Example with TableName rayon, alias
        /// t and NoSiSite 3: LEFT JOIN si_rayon AS si ON (si.no_rayon = t.no_rayon AND
        /// si.no_si_site = 3).
        /// </summary>
        protected override void ComputeAdditionalGetDataQueryJoins(StringBuilder StringToComplete, garvarenSite Config)
        {
            // rajout d'une jointure automatique
            StringToComplete.Append("LEFT JOIN ");
            StringToComplete.Append("si_");
            StringToComplete.Append(TableName);
            StringToComplete.Append(" AS si ON (si.");
            StringToComplete.Append("no_" + TableName);

            if (TableAlias != "")
            {
                StringToComplete.Append(" = " + TableAlias + ".");
            }

            StringToComplete.Append("no_" + TableName);
            StringToComplete.Append(" AND si.no_si_site = ");
            // NoSiSite is spliced into the SQL as raw text, so it must hold a bare numeric id.
            StringToComplete.Append(Config.NoSiSite);
            StringToComplete.Append(")");

        }
    }
}
