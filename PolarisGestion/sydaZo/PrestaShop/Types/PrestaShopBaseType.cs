using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using sydaZo.PrestaShop.Objects;

namespace sydaZo.PrestaShop.Types
{
    /// <summary>
    /// Change fingerprint holding a byte count and a digest. Length is compared before the digest,
    /// so inputs of different sizes never compare equal.
    /// </summary>
    public class HashSized
    {
        public long Length = 0;
        public byte[] Hash = null;

        /// <summary>
        /// Created on the first Add and dropped by Finish. An Add after Finish starts a new hash
        /// with Length reset to 0.
        /// </summary>
        SHA1 hashAlg = null;

        public static HashSized FromString(string data)
        {
            HashSized hash = new HashSized();
            hash.Add(data);
            hash.Finish();
            return hash;
        }

        /// <summary>
        /// Null adds nothing. The copy TransformBlock writes goes back into data itself and is
        /// never read.
        /// </summary>
        public void Add(byte[] data)
        {
            if (data == null)
                return;
            if (hashAlg == null)
            {
                hashAlg = new SHA1Managed();
                Length = 0;
            }
            Length += data.Length;
            hashAlg.TransformBlock(data, 0, data.Length, data, 0);
        }

        /// <summary>
        /// Text is hashed as UTF-8. Null and "" add nothing, so they fingerprint the same as no
        /// input.
        /// </summary>
        public void Add(string data)
        {
            if (data == null || data == "")
                return;
            Add(System.Text.Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Hash stays null until this runs. With no prior Add the result is the digest of zero
        /// bytes, with Length 0.
        /// </summary>
        public void Finish()
        {
            if (hashAlg == null)
            {
                hashAlg = new SHA1Managed();
                Length = 0;
            }
            hashAlg.TransformFinalBlock(new byte[0], 0, 0);
            Hash = hashAlg.Hash;
            hashAlg = null;
        }

        /// <summary>
        /// Two unfinished objects, both with a null Hash, count as equal when their Length matches.
        /// </summary>
        public bool IsEquals(object obj)
        {
            HashSized HashObj = obj as HashSized;
            if (HashObj == null)
                return false;
            if (HashObj.Length != Length)
            {
                return false;
            }

            byte[] Hash1 = Hash;
            byte[] Hash2 = HashObj.Hash;
            if (Hash1 == null && Hash2 == null)
                return true;
            if (Hash1 == null || Hash2 == null)
                return false;
            if (Hash1.Length != Hash2.Length)
                return false;
            for (int i = 0; i < Hash1.Length; ++i)
            {
                if (Hash1[i] != Hash2[i])
                    return false;
            }
            return true;
        }
    }

    // Type de base pour la volonté d'exportation
    public abstract class PrestaShopBaseType
    {
        /// <summary>
        /// Baseline for HasBeenModified. If nothing loaded it first, the first read of
        /// HasBeenModified takes the baseline then and returns false.
        /// </summary>
        private HashSized _OriginHash = null;

        // Indique si la propriété a été modifié pour la webservice
        // @return Vrai si modifié
        public virtual bool HasBeenModified { get { if (_OriginHash == null) RecomputeHash(); return !_OriginHash.IsEquals(ComputeHash()); } }

        // Annonce la cohérence des propriétés X
        // @return un hash sité
        public abstract HashSized ComputeHash();

        // Recalcul la cohérence originale
        public void RecomputeHash()
        {
            // Makes the current state the baseline, so HasBeenModified reads false until a later
            // change.
            _OriginHash = ComputeHash();
        }

        // Ecris la value dans le message à destination de la WebService
        // @parameter xmlWriter L'objet a écrire 
        protected abstract void OnWriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter);

        // Défini la value via message
        // @parameter readingNode L'objet a lire 
        protected abstract void OnLoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode);

        // Ecris la value dans le message à destination de la WebService
        // @parameter xmlWriter L'objet a écrire 
        public void WriteTo(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlWriter xmlWriter)
        {
            OnWriteTo(webService, propAttribute, xmlWriter);
        }

        // Défini la value via message
        // @parameter readingNode L'objet a lire 
        public void LoadFrom(PrestaShopWebService webService, PrestaShopAttribute propAttribute, XmlNode readingNode)
        {
            OnLoadFrom(webService, propAttribute, readingNode);
            // The baseline is taken after loading, so freshly read values count as unmodified.
            _OriginHash = ComputeHash();
        }
    }
}
