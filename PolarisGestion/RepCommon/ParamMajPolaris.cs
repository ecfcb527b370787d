/*
 * Holds an XML-serializable update request: a NoProfil value, an optional wanted date and version,
 * and the UTC time the request object was built.
 */
using System;
using TemplateObjet;
using System.Xml.Serialization;

namespace RepCommon
{
    public class ParamMajPolaris : SerializableXml<ParamMajPolaris>
    {
        public string NoProfil;
        public DateTime? DateWanted;
        public string VersionWanted;
        public DateTime DateAsked;

        public ParamMajPolaris()
        {
        }
        public ParamMajPolaris(string NoProfil, DateTime? DateWanted, string VersionWanted)
        {
            this.NoProfil = NoProfil;
            this.DateWanted = DateWanted;
            this.VersionWanted = VersionWanted;
            this.DateAsked = DateTime.UtcNow;
        }
    }
}
