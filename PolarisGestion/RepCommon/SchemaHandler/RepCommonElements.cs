/*
 * Declares the schema computing contract: an implementation receives InfoTables by reference with
 * a database connection, may replace that InfoTables, and returns strings.
 */
using System.CodeDom;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Data;
using NetworkLayer;
using Npgsql;
using RepCommon.Constantes;
using RepCommon.Formats;

namespace RepCommon.SchemaHandler
{
    public interface ISchemaHandler
    {
        string[] ComputeSchema(ref InfoTables infoTables, IDbConnection Connection);
    }
}
