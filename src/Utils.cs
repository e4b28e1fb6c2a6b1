/*
 * Loads local key=value settings, fetches the remote application configuration and starts the
 * client program. SetConfig picks the test or production address by environment code, waits for
 * ApplicationInfoConfig, and stores the result in the shared static Config; DownloadFile and
 * OpenApp read it afterwards. The process exits if nothing could be fetched. ConvertXmlToObject
 * copies each child of the XML "result" element, by its "value" attribute, onto the AppConfig
 * property whose lower-cased name matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace UpdaterUtils
{
    public static class Utils
    {
        public const string TestEnv = "T";
        public const string ProductionEnv = "P";
        /// <summary>
        /// Filled only by GetAppConfigFile. A repeated key throws on Add, so loading the file twice
        /// into the same dictionary also fails.
        /// </summary>
        public static Dictionary<string, string> AppProperties { get; set;} = new Dictionary<string, string>();

        //Production
        public static string Production = ProductionBrokerURL.MOU;
        
        //Test
        public static string Test = TestBrokerURL.MOU;
        

        //i2infoAPI File
        public static AppConfig Config;
        
        public static void GetAppConfigFile()
        {
            try
            {
                using (StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "/app.properties"))
                {
                    // Split text by Line Seperators such as \r \n\
                    var parameter = sr.ReadToEnd().Split(new[] {'\r', '\n'},
                        StringSplitOptions.RemoveEmptyEntries);

                    foreach (var variable in parameter)
                    {
                        var parameterizes = variable.Split('=');
                        // Everything after the first '=' is joined back together, so "url=a=b"
                        // gives the key url and the value "a=b".
                        if (parameterizes.Length > 2)
                        {
                            List<string> values = new List<string>();
                            for (int i = 0; i < parameterizes.Length; i++)
                            {
                                if (i > 0)
                                    values.Add(parameterizes[i]);
                            }
                            
                            AppProperties.Add(parameterizes[0],string.Join("=", values));
                        }
                        else
                              AppProperties.Add(parameterizes[0], parameterizes.Length == 2 ? parameterizes[1] : null);
                    }
                }
            }
            catch (Exception e)
            {
                // The new exception carries only the message text of the original.
                throw new Exception(e.Message);
            }
        }

        public static void OpenApp(string[] path, string args, Form form, bool dl = false)
        {
            // Path.Combine rejoins the segments split on '/'. If the first segment is empty
            // because the path started with '/', the root is added back.
            var appPath = (path[0] == "" ? "/" : "") + Path.Combine(path);
            if (File.Exists(appPath))
            {
                // The form closes only after Process.Start succeeds; if it throws, the form stays
                // open.
                System.Diagnostics.Process.Start(appPath,args);
                form.Close();
            }
            else
            {
                if (dl)
                {
                    // The form stays open during the download. DownloadComplete later calls
                    // OpenApp with dl false, so this does not repeat.
                    DownloadFile.StartDownloadClient(form, Config.Version, args);
                }
                else
                {
                    MessageBox.Show("Cannot find application " + appPath);
                    form.Close();
                }
            }
        }

        public static void SetConfig(string environment)
        {
            // Result blocks the caller. Because the first await in ApplicationInfoConfig uses
            // ConfigureAwait(false), the rest of that method does not wait for this thread.
            Config = ApplicationInfoConfig(environment == TestEnv ? Test : Production).Result;
            
            // Exit code 1 follows the message box shown for an unreachable server or a non-200
            // reply.
            if(Config == null)
                Environment.Exit(1);
        }

        public static async Task<AppConfig> ApplicationInfoConfig(string i2infoPath)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    // Any status other than 200, including other 2xx codes, counts as a failure.
                    var response = await client.GetAsync(i2infoPath + "?device=S").ConfigureAwait(false);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Parse errors from ConvertXmlToObject are caught below and reported as a
                        // connection failure.
                        return ConvertXmlToObject(await response.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        MessageBox.Show("Cannot Connect to Config Server.");
                        return null;
                    }
                }
                catch
                {
                    MessageBox.Show("Cannot Connect to Config Server.");
                    return null;
                }
            }
        }
        private static AppConfig ConvertXmlToObject(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            
            // This finds the root only if it is named result; otherwise it is null and the loop
            // throws, which the caller catches.
            XmlNode resultxml = xmlDoc.SelectSingleNode("result");
            
            AppConfig appConfig = new AppConfig();
            
            foreach (var property in appConfig.GetType().GetProperties())
            {
              // Names are lower-cased, so Updaterurl looks for "updaterurl". Read-only properties
              // are skipped, and a matching element without a "value" attribute throws.
              var node =  resultxml.SelectSingleNode(property.Name.ToLower());
              if (node != null && property.SetMethod != null)
                    property.SetValue(appConfig, node.Attributes["value"].Value);
            }

            return appConfig;

        }
        
        public class AppConfig
        {
            public string Version  { get; set; }
            public string Updaterversion  {get;set;}
            public string Updaterurl  {get;set;}
            public string Updatername { get; set; }
            public string Clienturl { get; set; }
            public string Clientzipname
            {
                // Takes the last segment of Clienturl, so ".../files/client.zip" gives
                // "client.zip"; throws if Clienturl is null.
                get => this.Clienturl.Split('/').ToList().LastOrDefault();
            }
            
            public string Clientname  {get;set;}
            
            public string Clientexename
            {
                get => this.Clientname + ".exe";
            }
            public string Clientargs  {get;set;}
            public string Registryname
            {
                get
                {
                    // Clientargs is a ';' list. With "brokerid=7", Enum.Parse gives VALBENIX and
                    // the result is Clientname + "VALBENIX"; an unknown name throws, while an
                    // undefined number such as "99" gives Clientname + "99".
                    var headParam = this.Clientargs.Split(';').ToList().Find(x => x.Contains("brokerid"));
                    if (!string.IsNullOrEmpty(headParam))
                    {
                        var param = headParam.Split('=');
                        if (param.Length == 2)
                        {
                            var broker = (EnumBroker)Enum.Parse(typeof(EnumBroker), param[1]);
                            // Reading this property also sets Broker, which stays null until it is
                            // read with a brokerid item present.
                            this.Broker = broker.ToString();
                            return this.Clientname + broker.ToString();
                        }
                        
                    }
                    // Used when there is no brokerid item or the item does not split into exactly
                    // two parts.
                    return this.Clientname;
                }
                
            }

            public string Broker { get; set; }

        }
       
    }
}
