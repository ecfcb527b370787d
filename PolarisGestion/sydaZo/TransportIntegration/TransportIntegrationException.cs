/*
 * Defines the exception raised when a product lacks shipping data. It keeps which items are
 * missing as combinable flags, together with the model number, the parcel and the product
 * description. Its message, built in French, names each missing item through that item's
 * Description attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using TemplateObjet;
using sydaZo.GestionCdes;

namespace sydaZo.TransportIntegration
{
    /// <summary>
    /// Exception pour rassembler les erreurs de type champ manquant
    /// doit etre catché par l'appelant
    /// </summary>
    [Obsolete]
    public class TransportIntegrationMissingException : Exception
    {
        public readonly MissingInfo InfoMissing;
        public readonly string NoModele;
        public readonly Colis Colis;
        public readonly string Description;

        // informations manquantes
        [Flags]
        public enum MissingInfo {
            /// <summary>
            /// The values are powers of two so that several can be combined in one value; none is 0
            /// and never matches in GetMessage.
            /// </summary>
            none = 0,
            [Description("poids")] poids = 1,
            [Description("code tarifaire harmonisé")] hscode = 2,
            [Description("Pays d'origine")] country = 4,
            [Description("poids du colis")] poids_colis = 8,
        };

        /// <summary>
        /// The message is built before the fields are assigned, from the same infoMissing and
        /// description arguments.
        /// </summary>
        public TransportIntegrationMissingException(MissingInfo infoMissing, Colis colis, string no_modele, string description)
            : base(GetMessage(infoMissing,description))
        {
            this.NoModele = no_modele;
            this.Colis = colis;
            this.Description = description;
            this.InfoMissing = infoMissing;
        }

        /// <summary>
        /// Walks every MissingInfo value and appends the description of each one whose bit is set
        /// in infoMissing, followed by ", ". For example, poids | country (5) lists poids and then
        /// Pays d'origine. The final Remove drops the last two characters, which are the trailing
        /// separator when at least one bit matched.
        /// </summary>
        private static string GetMessage(MissingInfo infoMissing, string description)
        {
            StringBuilder messbuilder = new StringBuilder();
            messbuilder.AppendFormat("Il manque les informations suivantes pour le produit «{0}» : ", description);
 
            foreach (MissingInfo val in Enum.GetValues(typeof(MissingInfo)))
            {
                // none never passes this test, because any value & 0 is 0.
                if ((infoMissing & val) > 0)
                {
                    messbuilder.Append(EnumDescription.ReturnDescription(val)); // description
                    messbuilder.Append(", ");
                }
            }

            // on enlève la dernière virgule
            return messbuilder.Remove(messbuilder.Length - 2, 2).ToString();
        }
    }
}
