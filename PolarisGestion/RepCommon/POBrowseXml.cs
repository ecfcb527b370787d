/*
 * Describes one browse configuration in XML-serializable form. ParameBrowseSequenceXml wraps a
 * single ParameBrowseSequence. That sequence holds identifiers, a list of ParameBrowseColonne
 * column settings, extra SQL text and three integer settings named after PostgreSQL planner
 * parameters. Each column entry carries its own SQL field expression, width, alignment, colors,
 * tooltip and total/sort flags.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using NetworkLayer;
using TemplateObjet;
using LoadResources;
using TemplateObjet.Interfaces;

namespace RepCommon
{
    public class ParameBrowseSequenceXml : SerializableXml<ParameBrowseSequenceXml>, IRemoteFileDesc
    {
        /// <summary>
        /// Returns a new empty list on every call, so this descriptor reports no dependency UIDs.
        /// </summary>
        public List<string> CollectDependencyUID()
        {
            return new List<string>();
        }

        public ParameBrowseSequence ParameBrowseSequence = new ParameBrowseSequence();
    }

    public class ParameBrowseSequence
    {
        /// <summary>
        /// Excluded from XML, so a freshly deserialized sequence has Revision 0 until something
        /// sets it.
        /// </summary>
        [XmlIgnore]
        public int Revision = 0;

        [DefaultValue(false)]
        public bool ForceActiveGroupeBy = false;

        public string UID = "";
        public string GuidBrowse = "";
        public string GuildBrowse = "";

        public List<ParameBrowseColonne> AddBrowseColonne = new List<ParameBrowseColonne>();

        public string AddSqlAddTable = "";

        /// <summary>
        /// XmlSerializer leaves out a field whose value equals its DefaultValue, so these three are
        /// written only when they differ from -1.
        /// </summary>
        [DefaultValue(-1)]
        public int Geqo_threshold = -1;
        [DefaultValue(-1)]
        public int Join_collapse_limit = -1;
        [DefaultValue(-1)]
        public int From_collapse_limit = -1;
    }

    public class ParameBrowseColonne
    {
        public bool AutoTotal = false;
        public bool ColorFix = false;
        public bool ReturnLigneCol = false;
        public bool VideSiDouble = false;
        public int  Lieur = 0;
        public System.Drawing.Rectangle MargeColumn;

        public string ChampSQL = "";
        public string ProcedureFormatagePTransformProcStyle = "";

        public ColumnCasing FormatChamp = ColumnCasing.Style;
        public string ColForeColor = "";
        public PContentAlignment ColAlign = PContentAlignment.MiddleLeft;
        public bool AutoTrie = true;
        public string TitreSuperieur = "";
        public string InfoToolTip = "";
        public string Text = "";
        public int Width = 30;
        public PContentAlignment TextAlign = PContentAlignment.MiddleLeft;
        public string ForeColor = "";
    }
}
