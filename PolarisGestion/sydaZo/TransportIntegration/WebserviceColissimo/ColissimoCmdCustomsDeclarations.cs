/*
 * Models the customs part of a label request. CustomsDeclarations carries an include flag and a
 * CustomsBlock; the block holds one CustomsDeclarationsArticle per product line plus a category
 * that defaults to "3". The article constructor builds a short description from the model code,
 * the meaningful level labels and the size. It also normalises currency and origin country.
 */
using logger;
using RepCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet.API;

namespace sydaZo.TransportIntegration.WebserviceColissimo
{
    public class CustomsDeclarationsArticle
    {
        public int quantity;
        public decimal weight;
        public decimal value;
        public string originCountry;

        /// <summary>
        /// Kept read-only so that a caller can report which model lacks customs data when
        /// validation fails.
        /// </summary>
        private string _no_modele;

        public string no_modele
        {
            get
            {
                return _no_modele;
            }
        }

        public string description = "";
        public string hsCode = "";
        public string currency = "";
        public string artref = "";
        public string originalIdent = "A";

        /// <summary>
        /// Value and weight are per unit, and qty is the number of units; the caller passes weight
        /// already divided by 1000 and rounded.
        /// </summary>
        public CustomsDeclarationsArticle(string ean, string code_modele, string taille, 
            string niveau1, string niveau2, string niveau3, string niveau4,
            decimal unit_value, decimal unit_weight, int qty, string currency, string hscode, string no_modele, string codePays)
        {
            _no_modele = no_modele;
            System.Text.StringBuilder desc_str = new System.Text.StringBuilder();
            desc_str.Append(code_modele);
            // A level is skipped when it is null, blank, or equal to "par défaut" after trimming,
            // in any letter case. For example, code "ABC", niveau1 "Rouge", niveau2 "Par défaut"
            // and size "M" give "ABC Rouge M".
            if (niveau1 != null && niveau1.Trim() != "" && niveau1.Trim().ToLower() != "par défaut")
            {
                desc_str.Append(" ");
                desc_str.Append(niveau1);
            }
            if (niveau2 != null && niveau2.Trim() != "" && niveau2.Trim().ToLower() != "par défaut")
            {
                desc_str.Append(" ");
                desc_str.Append(niveau2);
            }
            if (niveau3 != null && niveau3.Trim() != "" && niveau3.Trim().ToLower() != "par défaut")
            {
                desc_str.Append(" ");
                desc_str.Append(niveau3);
            }
            if (niveau4 != null && niveau4.Trim() != "" && niveau4.Trim().ToLower() != "par défaut")
            {
                desc_str.Append(" ");
                desc_str.Append(niveau4);
            }
            // A size of "." counts as no size.
            if (taille != null && taille.Trim() != "" && taille.Trim().ToLower() != ".")
            {
                desc_str.Append(" ");
                desc_str.Append(taille);
            }
            // The description is cut to 64 characters, with '…' as the truncation marker.
            description = FormatString.Trunc(desc_str.ToString(), 64, '…');
            quantity = qty;
            weight = unit_weight;
            value = unit_value;
            this.currency = currency;
            // The ISO 4217 numeric code "978" is rewritten to the alphabetic "EUR"; every other
            // value passes through unchanged.
            if (this.currency == "978")
                this.currency = "EUR";
            artref = ean;
            this.hsCode = hscode;
            // The origin country is upper-cased; null stays null, and the caller then rejects the
            // article as missing its country.
            originCountry = codePays != null ? codePays.ToUpper() : null;
        }
    }

    public class CustomsDeclarationsCategory
    {
        /// <summary>
        /// The constructor overwrites this initial value with the string form of its int argument.
        /// </summary>
        public string value = "3";

        public CustomsDeclarationsCategory(int value = 3)
        {
            this.value = value.ToString();
        }
    }

    public class CustomsDeclarationsOriginal
    {
        public int value;
        public string originalIdent = "A";
        public string originalInvoiceNumber = "";
        public string originalInvoiceDate = "";
    }

    public class CustomsBlock
    {
        public List<CustomsDeclarationsArticle> article = new List<CustomsDeclarationsArticle>();
        public CustomsDeclarationsCategory category = new CustomsDeclarationsCategory(3);
    }

    public class CustomsDeclarations
    {
        /// <summary>
        /// Stays 0 unless CmdGenerateLabel sets it to 1 for a destination that needs customs.
        /// </summary>
        public int includeCustomsDeclarations;
        public CustomsBlock contents = new CustomsBlock();
    }
}
