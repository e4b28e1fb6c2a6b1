/*
 * Test counterparts of ProductionBrokerURL with the same constant names. Utils.Test defaults to
 * the MOU entry here, and Utils.SetConfig uses it when the environment code is "T".
 */
namespace UpdaterUtils
{

    public static class TestBrokerURL
    {
        // Test Url
        public const string VALBENIX = "https://www.pre.broker-a.example/i2infoApi/I2Info.ashx";
        public const string ASP = "https://tradeuat.broker-b.example/i2infoApi/I2Info.ashx";
        public const string AWS = "https://qa.broker-c.example/trading-uat/i2infoApi/I2Info.ashx";
        public const string Pi = "https://qatrading.broker-d.example/i2infoApi/I2Info.ashx";
        public const string TELROTEC = "https://testitrade01.broker-e.example/i2infoApi/I2Info.ashx";
        public const string KCS = "https://uat.broker-f.example/i2infoApi/I2Info.ashx";
        public const string KF = "https://qa.broker-g.example/i2infoApi/I2Info.ashx";
        public const string KS = "https://onlineuat.broker-h.example/i2infoApi/I2Info.ashx";
        public const string KSS = "https://eftengine-uat.broker-i.example/i2infoapi/i2info.ashx";
        public const string TORNETIX = "https://finuat.broker-j.example/i2infoApi/I2Info.ashx";
        public const string RendaLio = "https://www.broker-k.example/i2infoapidev/i2info.ashx";
        public const string MST = "https://tradinguat.broker-l.example/i2infoApi/I2Info.ashx";
        public const string VELVILIO = "https://203.0.113.12/i2infoApi/I2Info.ashx";
        public const string OBBERA = "https://uat.broker-n.example/i2infoAPI/i2info.ashx";
        /// <summary>
        /// LOCAL and DEMO hold the same values as in ProductionBrokerURL, so choosing either gives
        /// the same server in both environments.
        /// </summary>
        public const string LOCAL = "http://localhost/i2info1/I2Info.ashx";
        public const string MOU = "https://www.vendor.example/i2infoApi_Test/I2Info.ashx";
        public const string DEMO = "https://www.vendor.example/i2infoApi_DEMO/i2info.ashx";
    }
}
