/*
 * Declares session kinds as single combinable bits. All joins four of them but leaves out
 * SessionSQLNotification (0x10), so masking a value with All drops that bit.
 */
using System;
using System.CodeDom;
using System.Xml.Schema;
using System.Xml.Serialization;
using NetworkLayer;
using Npgsql;
using RepCommon.Constantes;
using RepCommon.Formats;

namespace RepCommon.Utilitaires
{
    [Flags]
    public enum SessionType
    {
        NoSessionYet = 0x01,
        RepService = 0x02,
        FrontEnd = 0x04,
        SOAP = 0x08,
        SessionSQLNotification = 0x10,
        All = NoSessionYet | RepService | FrontEnd | SOAP
    }
}
