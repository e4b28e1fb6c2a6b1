/*
 * Production addresses of the configuration service, one constant per broker, named like the
 * EnumBroker members where both exist. Utils.Production defaults to the MOU entry.
 * Utils.ApplicationInfoConfig adds "?device=S" to whichever address is chosen and expects an XML
 * reply.
 */
namespace UpdaterUtils
{
    public static class ProductionBrokerURL
    {
        // Production Url
        public const string VALBENIX = "https://www.broker-a.example/i2infoApi/I2Info.ashx";
        public const string ASP = "https://trade1.broker-b.example/i2infoApi/I2Info.ashx";
        public const string AWS = "https://trading.broker-c.example/i2infoApi/I2Info.ashx";
        public const string Pi = "https://trading.broker-d.example/i2infoApi/i2info.ashx";
        public const string TELROTEC = "https://itrade.broker-e.example/i2infoApi/I2Info.ashx";
        public const string KCS = "https://www.broker-f.example/i2infoApi/I2Info.ashx";
        public const string KF = "https://trading.broker-g.example/i2infoApi/I2Info.ashx";
        public const string KS = "https://203.0.113.10/i2infoApi/I2Info.ashx";
        public const string KSS = "https://203.0.113.11/i2infoapi/i2info.ashx";
        public const string TORNETIX = "https://www.broker-j.example/i2infoApi/I2Info.ashx";
        public const string RendaLio = "https://www.broker-k.example/i2infoAPi/i2info.ashx";
        public const string MST = "https://tradingk.broker-l.example/i2infoApi/I2Info.ashx";
        public const string VELVILIO = "https://sso.broker-m.example/i2infoApi/I2Info.ashx";
        public const string OBBERA = "https://itrade.broker-n.example/i2infoApi/I2Info.ashx";
        /// <summary>
        /// LOCAL uses plain HTTP on the local machine and a different path from the other entries.
        /// </summary>
        public const string LOCAL = "http://localhost/i2info1/I2Info.ashx";
        public const string MOU = "https://www.vendor.example/i2infoApi/I2Info.ashx";
        /// <summary>
        /// DEMO has the same value here as in TestBrokerURL, so both environments reach the same
        /// server for it.
        /// </summary>
        public const string DEMO = "https://www.vendor.example/i2infoApi_DEMO/i2info.ashx";
    }
}
