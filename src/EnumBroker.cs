/*
 * Numeric broker identifiers. AppConfig.Registryname parses the brokerid value from the client
 * arguments into this enum, by name or by number.
 */
namespace UpdaterUtils
{
    public enum EnumBroker
    {
        KCS = 1,
        TORNETIX = 2,
        VELVILIO = 3,
        MST = 4,
        Pi = 5,
        PST = 6,
        VALBENIX = 7,
        ASP = 8,
        VALNETIX = 9,
        AWS = 10,
        TELROTEC = 11,
        OBBERA = 12,
        RendaLio = 13,
        AEC = 14,
        TNS = 15 ,
        GBX = 16,
        FSS = 17,
        MIDENO = 18,
        KS = 19,
        ZALLARIA = 20,
        KSS = 21,
        DEMO = 88,
        MOU = 90,
    }
}
