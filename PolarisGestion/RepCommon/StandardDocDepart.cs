/*
 * Gathers shared helpers. RepQueuedWork is the abstract base for XML-serializable work items that
 * carry a number and execution date and expose Run. DataVega wraps any IDataReader so that typed
 * reads of NULL columns give defaults and loosely typed columns are converted. ConvertionMetrique
 * parses text such as "1,5 kg" into integer amounts of a base unit, rounds them to package counts
 * and formats quantities and unit prices from those counts. CodeBars computes the check digit of a
 * numeric code and maps a 13-digit code to a 16-character string through a lookup table; the rest
 * are a typed collection, two tag attributes and a SQL fragment.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using LoadResources;
using TemplateObjet;
using RepCommon;
using NetworkLayer;
using Npgsql;

namespace RepCommon
{
    /// <summary>
    /// Base for work items saved as XML. Subclasses supply a title and implement Run, and may
    /// override the virtual defaults. NoWork and ExecutionDate are XmlIgnore, so they are not part
    /// of the serialized payload and must be filled through SetFromBase after the object is loaded.
    /// </summary>
    public abstract class RepQueuedWork : SerializableXml<RepQueuedWork>
    {
        protected long _NoWork;
        protected DateTime _ExecutionDate;

        [XmlIgnore]
        public long NoWork { get { return _NoWork; } }
        [XmlIgnore]
        public DateTime ExecutionDate { get { return _ExecutionDate; } }

        public abstract string GetWorkTitle();

        /// <summary>
        /// Defaults to 1; subclasses override it to report a different count for their type.
        /// </summary>
        public virtual int MaxProcessOfThisType
        { get { return 1; } }

        /// <summary>
        /// Defaults to the full name of the runtime type, so each concrete subclass reports its own
        /// value, e.g. a subclass X in namespace RepCommon gives "RepCommon.X".
        /// </summary>
        public virtual string ProcessType { get { return GetType().ToString(); } }

        /// <summary>
        /// Receives a progress object, an open connection and the daemon; the base version does
        /// nothing and returns true.
        /// </summary>
        public virtual bool OnEnqueue(ProgressTraitment traitment, System.Data.IDbConnection SqlConnection, NetworkLayer.Comm.VNWDaemon daemon)
        {
            return true;
        }

        /// <summary>
        /// Fills the two values kept outside XML; until it is called the getters return 0 and
        /// DateTime.MinValue.
        /// </summary>
        public void SetFromBase(long NoWork, DateTime ExecutionDate)
        {
            _NoWork = NoWork;
            _ExecutionDate = ExecutionDate;
        }

        /// <summary>
        /// The execution date is passed in explicitly here rather than read from the stored field.
        /// </summary>
        public abstract void Run(ProgressTraitment traitment, NetworkLayer.Comm.VNWDaemon daemon, DateTime ExecutionDate);
    }

    /// <summary>
    /// Wraps another IDataReader and forwards every call, except that several typed getters return
    /// a default for NULL and convert values of other types instead of failing. The wrapper owns
    /// the inner reader: Dispose disposes it and drops the reference.
    /// </summary>
    public class DataVega : IDataReader
    {
        private IDataReader _IDataReader;

        public DataVega(IDataReader IDataReader)
        {
            _IDataReader = IDataReader;
        }

        #region Membres de IDataRecord

        /// <summary>
        /// Both indexers forward as is, with none of the NULL handling of the typed getters.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return _IDataReader[name];
            }
        }

        public object this[int i]
        {
            get
            {
                return _IDataReader[i];
            }
        }

        #endregion

        #region Membres de IDataReader

        public int Depth
        {
            get { return _IDataReader.Depth; }
        }

        public int FieldCount
        {
            get { return _IDataReader.FieldCount; }
        }

        public bool IsClosed
        {
            get { return _IDataReader.IsClosed; }
        }

        public int RecordsAffected
        {
            get { return _IDataReader.RecordsAffected; }
        }

        public void Close()
        {
            _IDataReader.Close();
        }

        #endregion

        #region Membres de IDataRecord

        /// <summary>
        /// NULL gives false. A stored bool is read natively; a string is matched to "true" or
        /// "false" ignoring case; anything else goes through Convert.ToDecimal and is true only
        /// above 0. E.g. 1 gives true, "0" and -3 give false, and "yes" fails conversion and raises
        /// LException carrying the value.
        /// </summary>
        public bool GetBoolean(int i)
        {
            if (_IDataReader.IsDBNull(i)) return false;

            object val = _IDataReader.GetValue(i);
            if (val == null) return false;
            // The as-cast to Nullable<bool> yields a value only when the boxed object is a bool,
            // so every other type falls into the conversion branch.
            bool? isValBool = val as Nullable<Boolean>;

            if (isValBool.HasValue == false)
            {
                try
                {
                    string val_str = val as string;
                    if (val_str != null)
                    {
                        val_str = val_str.ToLower();

                        if(val_str == "true") return true;
                        else if (val_str == "false") return false;
                    }
                    // Strings other than true/false are parsed by Convert.ToDecimal with the
                    // current culture.
                    return (System.Convert.ToDecimal(val) > 0 ? true : false);
                }
                catch
                {
                    throw new LException("Impossible de convertir «{0}» en booléen", val);
                }
            }
            else return _IDataReader.GetBoolean(i);
        }

        public byte GetByte(int i)
        {
            return _IDataReader.GetByte(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return _IDataReader.GetBytes(i,
                fieldOffset, buffer, bufferoffset,
                length);
        }

        public char GetChar(int i)
        {
            return _IDataReader.GetChar(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return _IDataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(int i)
        {
            return _IDataReader.GetData(i);
        }

        public string GetDataTypeName(int i)
        {
            return _IDataReader.GetDataTypeName(i);
        }

        /// <summary>
        /// NULL gives DateTime.MinValue. Columns typed as DateTime are read natively; any other
        /// type is turned into text by GetString and parsed by Convert.ToDateTime with the current
        /// culture, so a format that culture can't read throws FormatException.
        /// </summary>
        public DateTime GetDateTime(int i)
        {
            if (_IDataReader.IsDBNull(i)) return DateTime.MinValue;
            if (_IDataReader.GetFieldType(i).Equals(typeof(System.DateTime)))
                return _IDataReader.GetDateTime(i);

            return System.Convert.ToDateTime(GetString(i));


        }

        /// <summary>
        /// NULL gives 0. Converts with the invariant culture, so a text value "12.5" reads as 12.5
        /// whatever the machine's locale.
        /// </summary>
        public decimal GetDecimal(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0;
            return System.Convert.ToDecimal(_IDataReader.GetValue(i), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NULL gives 0.0; unlike the integer getters, other values go straight to the inner typed
        /// getter with no conversion, as GetFloat does too.
        /// </summary>
        public double GetDouble(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0.0;
            return _IDataReader.GetDouble(i);
        }

        public Type GetFieldType(int i)
        {
            return _IDataReader.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0;
            return _IDataReader.GetFloat(i);
        }

        public Guid GetGuid(int i)
        {
            return _IDataReader.GetGuid(i);
        }

        /// <summary>
        /// NULL gives 0; otherwise Convert accepts other numeric or text types, rounding a
        /// fractional value to the nearest integer with ties to even (2.5 gives 2, 3.7 gives 4) and
        /// throwing OverflowException when out of range. GetInt32 and GetInt64 follow the same
        /// pattern.
        /// </summary>
        public short GetInt16(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0;
            return System.Convert.ToInt16(_IDataReader.GetValue(i));
        }

        public int GetInt32(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0;
            return System.Convert.ToInt32(_IDataReader.GetValue(i));
        }

        public long GetInt64(int i)
        {
            if (_IDataReader.IsDBNull(i)) return 0;
            return System.Convert.ToInt64(_IDataReader.GetValue(i));
        }

        public string GetName(int i)
        {
            return _IDataReader.GetName(i);
        }

        /// <summary>
        /// Lower-cases the name before lookup, so a caller writing "Code" reaches a column reported
        /// as "code", the form PostgreSQL gives unquoted identifiers.
        /// </summary>
        public int GetOrdinal(string name)
        {
            name = name.ToLower();
            return _IDataReader.GetOrdinal(name);
        }

        public DataTable GetSchemaTable()
        {
            return _IDataReader.GetSchemaTable();
        }

        /// <summary>
        /// NULL gives null rather than an empty string; other values use their own ToString, so
        /// numbers and dates come out in the current culture. GetDateTime relies on this for
        /// non-date columns.
        /// </summary>
        public string GetString(int i)
        {
            if (_IDataReader.IsDBNull(i)) return null;
            return _IDataReader.GetValue(i).ToString();
        }

        public object GetValue(int i)
        {
            return _IDataReader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            return _IDataReader.GetValues(values);
        }

        public bool IsDBNull(int i)
        {
            return _IDataReader.IsDBNull(i);
        }

        #endregion

        #region Membres de IDataReader

        public bool NextResult()
        {
            return _IDataReader.NextResult();
        }

        #endregion

        #region Membres de IDataReader

        public bool Read()
        {
            return _IDataReader.Read();
        }

        #endregion


        #region Membres de IDisposable

        /// <summary>
        /// After this the inner reference is null, so any further call on this wrapper, including a
        /// second Dispose, throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _IDataReader.Dispose();
            _IDataReader = null;
        }

        #endregion

        /// <summary>
        /// Returns the server's error code for a PostgresException and an empty string for any
        /// other exception.
        /// </summary>
        public static string CodeErreur(Exception e)
        {
            if (e is PostgresException) return ((PostgresException)e).Code.ToString();
            return "";
        }
    }

    /// <summary>
    /// Each constructor sets one of the four readonly unit fields and leaves the others at their
    /// default. The static methods need no instance: they turn values into integer amounts of a
    /// base unit, derive package counts from a package size (Taille) expressed in that base unit,
    /// and format quantities and prices.
    /// </summary>
    public class ConvertionMetrique
    {
        public readonly SystemeMetrique _SystemeMetrique;
        public readonly UniteMettre UniteMettre;
        public readonly UnitePoid UnitePoid;
        public readonly UniteVolume UniteVolume;

        public ConvertionMetrique(SystemeMetrique SystemeMetrique)
        {
            _SystemeMetrique = SystemeMetrique;
        }

        public ConvertionMetrique(UniteMettre UniteMettre)
        {
            this.UniteMettre = UniteMettre;
        }

        public ConvertionMetrique(UnitePoid UnitePoid)
        {
            this.UnitePoid = UnitePoid;
        }

        public ConvertionMetrique(UniteVolume UniteVolume)
        {
            this.UniteVolume = UniteVolume;
        }

        /// <summary>
        /// k multiplies by 1000 and m by 1000000. The cast truncates toward zero, e.g. 1.2345 with
        /// k gives 1234, and a result beyond int range throws OverflowException.
        /// </summary>
        public static int NormalisationValeur(decimal valeur, UniteIngenieur UniteIngenieur)
        {
            switch (UniteIngenieur)
            {
                case UniteIngenieur.Normal:
                    return (int)(valeur);

                case UniteIngenieur.k:
                    return (int)(valeur * 1000);

                case UniteIngenieur.m:
                    return (int)(valeur * 1000000);

                default:
                    throw new Exception(string.Format("unité {0} non supporté", UniteIngenieur));
            }
        }

        /// <summary>
        /// Converts to grams: 1.5 kg gives 1500 and 2 t gives 2000000; fractions of a gram are
        /// dropped by the cast.
        /// </summary>
        public static int NormalisationValeur(decimal valeur, UnitePoid UnitePoid)
        {
            switch (UnitePoid)
            {
                case UnitePoid.g:
                    return (int)(valeur);

                case UnitePoid.dag:
                    return (int)(valeur * 10);

                case UnitePoid.hg:
                    return (int)(valeur * 100);

                case UnitePoid.kg:
                    return (int)(valeur * 1000);

                case UnitePoid.t:
                    return (int)(valeur * 1000000);

                default:
                    throw new Exception(string.Format("unité {0} non supporté", UnitePoid));
            }
        }

        /// <summary>
        /// Dimension picks the base unit: 1 converts to millimetres, 2 to square metres, 3 to cubic
        /// metres, each factor being the linear factor raised to that power (hm² = 10000 m², hm³ =
        /// 1000000 m³). Units below the metre are accepted only for dimension 1; other combinations
        /// throw. 3 km³ would be 3000000000, which exceeds int and throws OverflowException.
        /// </summary>
        public static int NormalisationValeur(decimal valeur, UniteMettre UniteMettre, byte Dimension = 1)
        {
            switch (Dimension)
            {
                case 1:
                    switch (UniteMettre)
                    {
                        case UniteMettre.mm:
                            return (int)(valeur);

                        case UniteMettre.cm:
                            return (int)(valeur * 10);

                        case UniteMettre.dm:
                            return (int)(valeur * 100);

                        case UniteMettre.m:
                            return (int)(valeur * 1000);

                        case UniteMettre.dam:
                            return (int)(valeur * 10000);

                        case UniteMettre.hm:
                            return (int)(valeur * 100000);

                        case UniteMettre.km:
                            return (int)(valeur * 1000000);

                        default:
                            throw new Exception(string.Format("unité {0} et/ou dimension  non supporté", UniteMettre, Dimension));
                    }

                case 2:
                    switch (UniteMettre)
                    {
                        case UniteMettre.m:
                            return (int)(valeur);

                        case UniteMettre.dam:
                            return (int)(valeur * 100);

                        case UniteMettre.hm:
                            return (int)(valeur * 10000);

                        case UniteMettre.km:
                            return (int)(valeur * 1000000);

                        default:
                            throw new Exception(string.Format("unité {0} et/ou dimension  non supporté", UniteMettre, Dimension));
                    }

                case 3:
                    switch (UniteMettre)
                    {
                        case UniteMettre.m:
                            return (int)(valeur);

                        case UniteMettre.dam:
                            return (int)(valeur * 1000);

                        case UniteMettre.hm:
                            return (int)(valeur * 1000000);

                        case UniteMettre.km:
                            return (int)(valeur * 1000000000);

                        default:
                            throw new Exception(string.Format("unité {0} et/ou dimension  non supporté", UniteMettre, Dimension));
                    }

                default:
                    throw new Exception(string.Format("unité {0} et/ou dimension  non supporté", UniteMettre, Dimension));
            }
        }

        /// <summary>
        /// Converts to millilitres, e.g. 0.75 l gives 750.
        /// </summary>
        public static int NormalisationValeur(decimal valeur, UniteVolume UniteVolume)
        {
            switch (UniteVolume)
            {
                case UniteVolume.ml:
                    return (int)(valeur);

                case UniteVolume.cl:
                    return (int)(valeur * 10);

                case UniteVolume.dl:
                    return (int)(valeur * 100);

                case UniteVolume.l:
                    return (int)(valeur * 1000);

                case UniteVolume.dal:
                    return (int)(valeur * 10000);

                case UniteVolume.hl:
                    return (int)(valeur * 100000);

                case UniteVolume.kl:
                    return (int)(valeur * 1000000);

                default:
                    throw new Exception(string.Format("unité {0} non supporté", UniteVolume));
            }
        }

        /// <summary>
        /// Splits the text into an optional minus sign, digits with one optional separator, at most
        /// one space, and a unit symbol; "1,5 kg" gives "1,5" and "kg". The comma becomes a dot
        /// before StringSQL.SQLToDecimal parses the number. The symbol is matched to the system's
        /// unit enum ignoring case and scaled by the matching overload, so "1,5 kg" in Poid yields
        /// 1500.
        /// </summary>
        public static int NormalisationValeur(string Valeur, SystemeMetrique SystemeMetrique)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(
                @"^(?<numeric>([-]{0,1})([0-9]*)([\.|,]{0,1})([0-9]*))([\s]{0,1})(?<symbole>[\w\s]*)$");
            System.Text.RegularExpressions.MatchCollection mc = r.Matches(Valeur);
            string Numeric = "";
            string Symbole = "";
            // The pattern is anchored at both ends, so there is at most one match; with none, both
            // parts stay empty.
            foreach (System.Text.RegularExpressions.Match m in mc)
            {
                System.Text.RegularExpressions.GroupCollection groups = m.Groups;
                Numeric = groups["numeric"].Value.Trim();
                Symbole = groups["symbole"].Value.Trim();
            }

            decimal valeur = 0;
            // Text with no digits before the unit, or that the pattern rejects, leaves Numeric
            // empty and is refused here.
            if (Numeric != "") valeur = StringSQL.SQLToDecimal(Numeric.Replace(',', '.'));
            else throw new Exception("La valeur n'est pas un numéric");

            switch (SystemeMetrique)
            {
                case SystemeMetrique.Quantite:
                    // Without a symbol each system falls back to its base unit: Normal, g, m, m,
                    // mm or ml. A symbol not in the enum makes Enum.Parse throw ArgumentException.
                    UniteIngenieur UniteIngenieur = UniteIngenieur.Normal;
                    if (Symbole != "") UniteIngenieur = (UniteIngenieur)Enum.Parse(typeof(UniteIngenieur), Symbole, true);
                    return NormalisationValeur(valeur, UniteIngenieur);

                case SystemeMetrique.Poid:
                    UnitePoid UnitePoid = UnitePoid.g;
                    if (Symbole != "") UnitePoid = (UnitePoid)Enum.Parse(typeof(UnitePoid), Symbole, true);
                    return NormalisationValeur(valeur, UnitePoid);

                // Cubic and square metres reuse the length enum with dimension 3 or 2, so "2 dam"
                // gives 2000 here and 200 for square metres.
                case SystemeMetrique.MettreCube:
                    UniteMettre UniteMettre = UniteMettre.m;
                    if (Symbole != "") UniteMettre = (UniteMettre)Enum.Parse(typeof(UniteMettre), Symbole, true);
                    return NormalisationValeur(valeur, UniteMettre, 3);

                case SystemeMetrique.MettreCarre:
                    UniteMettre UniteMettre2 = UniteMettre.m;
                    if (Symbole != "") UniteMettre2 = (UniteMettre)Enum.Parse(typeof(UniteMettre), Symbole, true);
                    return NormalisationValeur(valeur, UniteMettre2, 2);

                case SystemeMetrique.Mettre:
                    UniteMettre UniteMettre3 = UniteMettre.mm;
                    if (Symbole != "") UniteMettre3 = (UniteMettre)Enum.Parse(typeof(UniteMettre), Symbole, true);
                    return NormalisationValeur(valeur, UniteMettre3, 1);

                case SystemeMetrique.Litre:
                    UniteVolume UniteVolume = UniteVolume.ml;
                    if (Symbole != "") UniteVolume = (UniteVolume)Enum.Parse(typeof(UniteVolume), Symbole, true);
                    return NormalisationValeur(valeur, UniteVolume);

                // Systems not listed give 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Number of packages of size Taille needed for the text amount, rounded away from zero.
        /// E.g. "1500g" in Poid with Taille 400: 1500 / 400 is 3 remainder 300, so 3 + 1 = 4; for
        /// -1500 the result is -4. A Taille of 0 counts as 1.
        /// </summary>
        public static int NormalisationValeur(string Valeur, SystemeMetrique SystemeMetrique, int Taille)
        {
            int QteG = NormalisationValeur(Valeur, SystemeMetrique);
            // Returning early on 0 also keeps the QteG / Math.Abs(QteG) step below from dividing
            // by zero.
            if (QteG == 0) return 0;
            if (Taille == 0) Taille = 1;
            // QteG / Math.Abs(QteG) is +1 or -1, pushing the truncated quotient one step further
            // from zero.
            if (QteG % Taille != 0) return QteG / Taille + QteG / Math.Abs(QteG);
            return QteG / Taille;
        }

        /// <summary>
        /// Shows a package count followed by its total in the display unit: Valeur × Taille,
        /// divided by 1000 to go from grams, millimetres or millilitres. E.g. Poid, Valeur 3,
        /// Taille 500 gives "3 (1.5 Kg)", the numbers written in the current culture. Zero or an
        /// unlisted system gives an empty string.
        /// </summary>
        public static string AfficheQte(SystemeMetrique SystemeMetrique, decimal Valeur, int Taille)
        {
            if (Valeur == 0) return "";
            string Valstr = "";
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Quantite:
                    Valstr = Valeur.ToString();
                    break;

                case SystemeMetrique.Poid:
                    Valstr = string.Format("{0} ({1} Kg)", Valeur, ((Valeur * Taille) / 1000));
                    break;

                case SystemeMetrique.MettreCube:
                    Valstr = string.Format("{0} ({1} m³)", Valeur, (Valeur * Taille));
                    break;

                case SystemeMetrique.MettreCarre:
                    Valstr = string.Format("{0} ({1} m²)", Valeur, (Valeur * Taille));
                    break;

                case SystemeMetrique.Mettre:
                    Valstr = string.Format("{0} ({1} m)", Valeur, ((Valeur * Taille) / 1000));
                    break;

                case SystemeMetrique.Litre:
                    Valstr = string.Format("{0} ({1} l)", Valeur, ((Valeur * Taille) / 1000));
                    break;
            }
            return Valstr;
        }

        /// <summary>
        /// Same totals as AfficheQte as a number: Valeur × Taille, divided by 1000 for weight,
        /// length and volume; 0 for Valeur 0 or an unlisted system.
        /// </summary>
        public static decimal Qte(SystemeMetrique SystemeMetrique, decimal Valeur, int Taille)
        {
            if (Valeur == 0) return 0;
            decimal Valdec = 0;
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Quantite:
                    {
                        Valdec = Valeur;
                        break;
                    }
                case SystemeMetrique.Poid:
                    {
                        Valdec = ((Valeur * Taille) / 1000);
                        break;
                    }
                case SystemeMetrique.MettreCube:
                    {
                        Valdec = (Valeur * Taille);
                        break;
                    }
                case SystemeMetrique.MettreCarre:
                    {
                        Valdec = (Valeur * Taille);
                        break;
                    }
                case SystemeMetrique.Mettre:
                    {
                        Valdec = ((Valeur * Taille) / 1000);
                        break;
                    }
                case SystemeMetrique.Litre:
                    {
                        Valdec = ((Valeur * Taille) / 1000);
                        break;
                    }
            }
            return Valdec;
        }

        /// <summary>
        /// Builds "total unit x price/unit" with the given number format, the price per display
        /// unit being PV times BasePv. E.g. Poid, Taille 250, PV 2: BasePv is 1000 / 250 = 4, so
        /// Valeur 3 reads as 0.75 Kg x 8 per Kg, the price in that format's currency style.
        /// Quantite shows Valeur x PV directly.
        /// </summary>
        public static string AfficheQtePV(System.Globalization.NumberFormatInfo NumberFormatInfo, SystemeMetrique SystemeMetrique, decimal Valeur, int Taille, decimal PV)
        {
            if (Valeur == 0) return "";
            string Valstr = "";
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Quantite:
                    Valstr = string.Format(NumberFormatInfo, "{0} x {1:c}", Valeur, PV);
                    break;

                case SystemeMetrique.Poid:
                    Valstr = string.Format(NumberFormatInfo, "{0} Kg x {1:c}/Kg", ((Valeur * Taille) / 1000), (BasePv(SystemeMetrique, Taille) * PV));
                    break;

                case SystemeMetrique.MettreCube:
                    Valstr = string.Format(NumberFormatInfo, "{0} m³ x {1:c}/m³", (Valeur * Taille), (BasePv(SystemeMetrique, Taille) * PV));
                    break;

                case SystemeMetrique.MettreCarre:
                    Valstr = string.Format(NumberFormatInfo, "{0} m² x {1:c}/m²", (Valeur * Taille), (BasePv(SystemeMetrique, Taille) * PV));
                    break;

                case SystemeMetrique.Mettre:
                    Valstr = string.Format(NumberFormatInfo, "{0} m x {1:c}/m", ((Valeur * Taille) / 1000), (BasePv(SystemeMetrique, Taille) * PV));
                    break;

                case SystemeMetrique.Litre:
                    Valstr = string.Format(NumberFormatInfo, "{0} l x {1:c}/l", ((Valeur * Taille) / 1000), (BasePv(SystemeMetrique, Taille) * PV));
                    break;
            }
            return Valstr;
        }

        /// <summary>
        /// Quantite and unlisted systems give an empty symbol.
        /// </summary>
        public static string SymboleMetrique(SystemeMetrique SystemeMetrique)
        {
            string Valstr = "";
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Poid:
                    Valstr = "Kg";
                    break;

                case SystemeMetrique.MettreCube:
                    Valstr = "m³";
                    break;

                case SystemeMetrique.MettreCarre:
                    Valstr = "m²";
                    break;

                case SystemeMetrique.Mettre:
                    Valstr = "m";
                    break;

                case SystemeMetrique.Litre:
                    Valstr = "l";
                    break;

                case SystemeMetrique.Quantite:
                    break;
            }
            return Valstr;
        }

        /// <summary>
        /// Multiplies before dividing, e.g. 2 with units 1000 and 10 gives 200; UniteReponce 0
        /// throws DivideByZeroException.
        /// </summary>
        public static decimal Convert(decimal Valeur, int UniteValeur, int UniteReponce)
        {
            return (Valeur * UniteValeur / UniteReponce);
        }

        /// <summary>
        /// Integer division drops the fraction: TailleA 1000 over TailleV 300 gives 3. Quantite
        /// returns 1 before dividing, so TailleV 0 throws only for other systems.
        /// </summary>
        public static int FacteurQte(SystemeMetrique SystemeMetrique, int TailleA, int TailleV)
        {
            if (SystemeMetrique == SystemeMetrique.Quantite) return 1;
            return (TailleA / TailleV);
        }

        public static int FacteurPv(SystemeMetrique SystemeMetrique, int TailleA, int TailleV)
        {
            return (BasePv(SystemeMetrique, TailleV));
        }

        /// <summary>
        /// Packages of size TailleV that make one display unit, rounded away from zero through the
        /// Taille overload. Length starts from "1m" = 1000 mm, so TailleV 250 gives 4; weight and
        /// volume start from 1000 g or 1000 ml. Area and volume in metres start from 1, so any
        /// positive TailleV gives 1. Other systems give 1.
        /// </summary>
        public static int BasePv(SystemeMetrique SystemeMetrique, int TailleV)
        {
            switch (SystemeMetrique)
            {
                case SystemeMetrique.Mettre:
                case SystemeMetrique.MettreCarre:
                case SystemeMetrique.MettreCube:
                   return ConvertionMetrique.NormalisationValeur("1m", SystemeMetrique, TailleV);

                case SystemeMetrique.Poid:
                    return ConvertionMetrique.NormalisationValeur("1kg", SystemeMetrique, TailleV);

                case SystemeMetrique.Litre:
                    return ConvertionMetrique.NormalisationValeur("1l", SystemeMetrique, TailleV);

                default:
                    return 1;
            }
        }
    }

    public class CodeBars
    {
        /// <summary>
        /// Pads the numeric value to at least 12 digits, weights digits at even positions by 1 and
        /// odd ones by 3 counting from the left, and returns the digit that brings the sum up to a
        /// multiple of 10. E.g. "000000000001": the 1 sits at position 11, the sum is 3, and 10 - 3
        /// gives '7'. Text that is not a number gives '\0'.
        /// </summary>
        public static char Cle(string Ean)
        {
            char Cle = '\0';
            try
            {
                string wean = System.Convert.ToDecimal(Ean).ToString("000000000000");

                int Somme = 0;
                for (int i = 0; i < wean.Length; i += 2)
                    Somme += wean[i] - 48;
                
                for (int i = 1; i < wean.Length; i += 2)
                    Somme += (wean[i] - 48) * 3;
                
                int Chiffre = 10 - Somme % 10;
                // A sum already ending in 0 would give 10; it is folded back to 0 so the key stays
                // one digit.
                if (Chiffre == 10) Chiffre = 0;

                Cle = (char)(Chiffre + 48);
            }
            catch
            {
                Cle = '\0';
            }
            return Cle;
        }

        /// <summary>
        /// Recomputes the key from all but the last character and compares. An empty string throws;
        /// a non-numeric body gives '\0', which a digit never matches.
        /// </summary>
        public static bool VerifCle(string Ean)
        {
            return (Ean[Ean.Length - 1] == CodeBars.Cle(Ean.Substring(0, Ean.Length - 1)));
        }

        /// <summary>
        /// Appends the computed key, or returns an empty string when no key can be computed.
        /// </summary>
        private static string CodeBarsAvecCle(string EanSansCle)
        {
            char Cle = CodeBars.Cle(EanSansCle);
            if (Cle != '\0') return EanSansCle + Cle.ToString();
            else return "";
        }

        /// <summary>
        /// Turns a 13-digit code into a 16-character string. The first digit picks a row of ParG:
        /// column 0 gives the first character, and columns 1 to 6 are base values to which digits 2
        /// to 7 are added. After a '-' separator, digits 8 to 13 each become 97 plus the digit. '!'
        /// follows the first character and closes the string. Text that is not a whole number gives
        /// an empty string.
        /// </summary>
        public static string Format(string Ean)
        {
            string Valstr = "";
            byte[,] ParG = new Byte[10, 7];
            ParG[0, 0] = 35;
            ParG[1, 0] = 36;
            ParG[2, 0] = 37;
            ParG[3, 0] = 38;
            ParG[4, 0] = 39;
            ParG[5, 0] = 40;
            ParG[6, 0] = 41;
            ParG[7, 0] = 42;
            ParG[8, 0] = 43;
            ParG[9, 0] = 44;
            ParG[0, 1] = 48;
            ParG[0, 2] = 48;
            ParG[0, 3] = 48;
            ParG[0, 4] = 48;
            ParG[0, 5] = 48;
            ParG[0, 6] = 48;
            ParG[1, 1] = 48;
            ParG[1, 2] = 48;
            ParG[1, 3] = 65;
            ParG[1, 4] = 48;
            ParG[1, 5] = 65;
            ParG[1, 6] = 65;
            ParG[2, 1] = 48;
            ParG[2, 2] = 48;
            ParG[2, 3] = 65;
            ParG[2, 4] = 65;
            ParG[2, 5] = 48;
            ParG[2, 6] = 65;
            ParG[3, 1] = 48;
            ParG[3, 2] = 48;
            ParG[3, 3] = 65;
            ParG[3, 4] = 65;
            ParG[3, 5] = 65;
            ParG[3, 6] = 48;
            ParG[4, 1] = 48;
            ParG[4, 2] = 65;
            ParG[4, 3] = 48;
            ParG[4, 4] = 48;
            ParG[4, 5] = 65;
            ParG[4, 6] = 65;
            ParG[5, 1] = 48;
            ParG[5, 2] = 65;
            ParG[5, 3] = 65;
            ParG[5, 4] = 48;
            ParG[5, 5] = 48;
            ParG[5, 6] = 65;
            ParG[6, 1] = 48;
            ParG[6, 2] = 65;
            ParG[6, 3] = 65;
            ParG[6, 4] = 65;
            ParG[6, 5] = 48;
            ParG[6, 6] = 48;
            ParG[7, 1] = 48;
            ParG[7, 2] = 65;
            ParG[7, 3] = 48;
            ParG[7, 4] = 65;
            ParG[7, 5] = 48;
            ParG[7, 6] = 65;
            ParG[8, 1] = 48;
            ParG[8, 2] = 65;
            ParG[8, 3] = 48;
            ParG[8, 4] = 65;
            ParG[8, 5] = 65;
            ParG[8, 6] = 48;
            ParG[9, 1] = 48;
            ParG[9, 2] = 65;
            ParG[9, 3] = 65;
            ParG[9, 4] = 48;
            ParG[9, 5] = 65;
            ParG[9, 6] = 48;

            try
            {
                // The value is padded to 13 digits and split into single digit values, so "123" is
                // treated as 0000000000123.
                byte[] Barcode = Array.ConvertAll(System.Convert.ToInt64(Ean).ToString("0000000000000").ToCharArray(), c => (byte)(c - '0'));
                char[] Car = new char[16];
                int Valint = Barcode[0];
                Car[0] = (char)ParG[Valint, 0];
                Car[1] = '!';
                Car[2] = (char)(ParG[Valint, 1] + Barcode[1]);
                Car[3] = (char)(ParG[Valint, 2] + Barcode[2]);
                Car[4] = (char)(ParG[Valint, 3] + Barcode[3]);
                Car[5] = (char)(ParG[Valint, 4] + Barcode[4]);
                Car[6] = (char)(ParG[Valint, 5] + Barcode[5]);
                Car[7] = (char)(ParG[Valint, 6] + Barcode[6]);
                Car[8] = '-';
                Car[9] = (char)(97 + Barcode[7]);
                Car[10] = (char)(97 + Barcode[8]);
                Car[11] = (char)(97 + Barcode[9]);
                Car[12] = (char)(97 + Barcode[10]);
                Car[13] = (char)(97 + Barcode[11]);
                Car[14] = (char)(97 + Barcode[12]);
                Car[15] = '!';

                for (int i = 0; i < Car.Length; i++)
                    Valstr += Car[i].ToString();
            }
            catch
            {
                Valstr = "";
            }
            return Valstr;
        }
    }

    /// <summary>
    /// Typed list over CollectionBase: the public methods take and return TypeCollection, and the
    /// hooks reject any other type with ArgumentException. This also covers items passed through
    /// the untyped IList interface that CollectionBase exposes.
    /// </summary>
    [Serializable]
    public class CollectionClass<TypeCollection> : CollectionBase
    {
        /// <summary>
        /// The getter casts the stored object, which the hooks keep to TypeCollection.
        /// </summary>
        public TypeCollection this[int index]
        {
            get { return (TypeCollection)List[index]; }
            set { List[index] = value; }
        }

        public int Add(TypeCollection value)
        {
            return (List.Add(value));
        }

        public int IndexOf(TypeCollection value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, TypeCollection value)
        {
            List.Insert(index, value);
        }

        protected override void OnClearComplete()
        {
            base.OnClearComplete();

        }

        public void Remove(TypeCollection value)
        {
            List.Remove(value);
        }

        public bool Contains(TypeCollection value)
        {
            return (List.Contains(value));
        }

        protected override void OnInsert(int index, object value)
        {
            if (!(value is TypeCollection))
                throw new ArgumentException(string.Format("Le type {0} n'est pas pris en compte dans le type {1}",value.GetType().ToString(), this.GetType().ToString()));
        }

        protected override void OnRemove(int index, object value)
        {
            if (!(value is TypeCollection))
                throw new ArgumentException(string.Format("Le type {0} n'est pas pris en compte dans le type {1}", value.GetType().ToString(), this.GetType().ToString()));
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is TypeCollection))
                throw new ArgumentException(string.Format("Le type {0} n'est pas pris en compte dans le type {1}",newValue.GetType().ToString(), this.GetType().ToString()));
        }

        /// <summary>
        /// CollectionBase calls this before insert, remove and set, so a wrong type is refused
        /// before the list changes.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (!(value is TypeCollection))
                throw new ArgumentException(string.Format("Le type {0} n'est pas pris en compte dans le type {1}", value.GetType().ToString(), this.GetType().ToString()));
        }
    }

    /// <summary>
    /// Attribute carrying a string tag; the parameterless constructor leaves it empty. Return casts
    /// to string what AttributeEnum&lt;TagFiltre&gt;.Return gives for the ElementDeSaisie value.
    /// </summary>
    public class TagFiltre : System.Attribute, IAttributeEnum
    {
        private string _Tag = "";

        public TagFiltre(string Tag) { _Tag = Tag; }
        #region Membres de IAttributeEnum

        public TagFiltre()
        {

        }

        public object Tag { get { return _Tag; } }

        public static string Return(ElementDeSaisie ElementDeSaisie)
        {
            return (string)AttributeEnum<TagFiltre>.Return(ElementDeSaisie);
        }

        #endregion
    }

    /// <summary>
    /// Same pattern as TagFiltre, read through AttributeEnum&lt;TagNInterne&gt;.
    /// </summary>
    public class TagNInterne : System.Attribute, IAttributeEnum
    {
        private string _Tag = "";

        public TagNInterne(string Tag) { _Tag = Tag; }
        #region Membres de IAttributeEnum

        public TagNInterne()
        {

        }

        public object Tag { get { return _Tag; } }

        public static string Return(ElementDeSaisie ElementDeSaisie)
        {
            return (string)AttributeEnum<TagNInterne>.Return(ElementDeSaisie);
        }

        #endregion
    }

    public class InfoPlanAchat
    {
        /// <summary>
        /// Lists three tables under the aliases m, c and a with no join condition; without added
        /// WHERE terms SQL would combine them as a cross product.
        /// </summary>
        public const string DefinitionFiltre = "FROM modele AS m, critmod AS c, article AS a";
    }
}
