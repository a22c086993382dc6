/*
 * Loads database settings, service URLs, navigation links and product entries from an INI file
 * that is found by walking up from the application's base directory. The constructor loads once.
 * NeedReload compares the file's last write time with the time of the last load, and Reload reads
 * everything again, overwriting each field in turn and replacing the two dictionaries with new
 * instances. Callers get the object through AppsServerConfigWrapper, which runs that check and the
 * reload under a lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using IniParser;
using IniParser.Model;
using System.IO;

namespace Melnotro.Classes
{
    public class AppsServerConfig
    {
        /// <summary>
        /// Name of the INI file that IniFilePath searches for, starting at the base directory and
        /// moving upward.
        /// </summary>
        private const string configFileName = "LocalVault.ini";

        // sections
        private const string dataSourceSection = "DataSource";
        private const string servicesSection = "Services";
        private const string navigationSection = "Navigation";
        private const string generalSection = "General";
        private const string productsSection = "Products";

        private string dbLocation = "";
        public string DbLocation { get { return dbLocation; } }

        private string dbType = "";
        public string DbType { get { return dbType; } }

        private string dbFilePath = "";
        public string DbFilePath { get { return dbFilePath; } }

        private string dbUserName = "";
        public string DbUserName { get { return dbUserName; } }

        private string dbPassword = "";
        public string DbPassword { get { return dbPassword; } }

        private string dbName = "";
        public string DbName { get { return dbName; } }


        private string webServiceUrl = "";
        public string WebServiceUrl { get { return webServiceUrl; } }


        private string indetityServiceUrl = "";
        public string IndetityServiceUrl { get { return indetityServiceUrl; } }


        private string securityServiceUrl = "";
        public string SecurityServiceUrl { get { return securityServiceUrl; } }


        private string edsServiceUrl = "";
        public string EdsServiceUrl { get { return edsServiceUrl; } }


        private string searchServiceUrl = "";
        public string SearchServiceUrl { get { return searchServiceUrl; } }

        private string vaultServiceUrl = "";
        public string VaultServiceUrl { get { return vaultServiceUrl; } }


        private string catalogServerUrl = "";
        public string CatalogServerUrl { get { return catalogServerUrl; } }

        private string tc2ServiceUrl = "";
        public string TC2ServiceUrl { get { return tc2ServiceUrl; } }

        private string tc2ConsoleUrl = "";
        public string TC2ConsoleUrl { get { return tc2ConsoleUrl; } }

        private string userManagementUrl = "";
        public string UserManagementUrl { get { return userManagementUrl; } }


        private string dataAcquisitionServiceUrl = "";
        public string DataAcqusitionServiceUrl { get { return dataAcquisitionServiceUrl; } }

		
        private string appRegistryUrl = "";
        public string AppRegistryServiceUrl { get { return appRegistryUrl; } }

        private string licenseAPIServiceUrl = "";
        public string LicenseAPIServiceUrl { get { return licenseAPIServiceUrl; } }

        private string shellUrl = "";
        public string ShellUrl { get { return shellUrl; } }


        private string accessControlType = "";
        public string AccessControlType { get { return accessControlType; } }

        /// <summary>
        /// Keys are link captions and values are hrefs, as the header uses them; each load builds a
        /// new dictionary, so references callers already hold keep the old entries.
        /// </summary>
        private Dictionary<string, string> navigation;
        public Dictionary<string, string> Navigation { get { return navigation; } }

        private Dictionary<string, string> products;
        public Dictionary<string, string> Products { get { return products; } }

        /// <summary>
        /// Parses the file again on every call instead of using the cached fields, so it reflects
        /// the file even before a reload; a missing section gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetConfigSectionValues(string Section)
        {
            Dictionary<string, string> ReturnDictionary = new Dictionary<string, string>();
            string filePath = IniFilePath();
            FileIniDataParser parser = new FileIniDataParser();
            IniData configData = parser.LoadFile(filePath);

            if (configData[Section] != null)
                foreach (KeyData keyData in configData[Section])
                    ReturnDictionary.Add(keyData.KeyName, keyData.Value);

            return ReturnDictionary;
        }

        /// <summary>
        /// Overwrites every setting from the given file and records the load time that NeedReload
        /// compares against.
        /// </summary>
        private void doLoadFromIni(string filePath)
        {
            FileIniDataParser parser = new FileIniDataParser();
            IniData configData = parser.LoadFile(filePath);

            dbLocation = configData[dataSourceSection]["DBLocation"];
            dbType = configData[dataSourceSection]["DataSourceType"];
            dbFilePath = configData[dataSourceSection]["DatabaseFile"];
            dbUserName = configData[dataSourceSection]["User"];
            dbPassword = configData[dataSourceSection]["Password"];
            dbName = configData[dataSourceSection]["DatabaseName"];

            webServiceUrl = configData[generalSection]["WebsiteDomain"];

            indetityServiceUrl = configData[servicesSection]["IdentityServiceURL"];
            securityServiceUrl = configData[servicesSection]["SecurityServiceURL"];
            edsServiceUrl = configData[servicesSection]["EDSServiceURL"];
            searchServiceUrl = configData[servicesSection]["SearchServiceURL"];
            vaultServiceUrl = configData[servicesSection]["VaultServiceURL"];
            catalogServerUrl = configData[servicesSection]["CatalogServiceURL"];
            tc2ServiceUrl = configData[servicesSection]["TC2ServiceURL"];
            tc2ConsoleUrl = configData[servicesSection]["TC2ConsoleURL"];
            userManagementUrl = configData[servicesSection]["UserManagementURL"];
            dataAcquisitionServiceUrl = configData[servicesSection]["AcquisitionServiceURL"];
            appRegistryUrl = configData[servicesSection]["AppRegistryServiceURL"];
            licenseAPIServiceUrl = configData[servicesSection]["LicenseAPIServiceURL"];
            shellUrl = configData[servicesSection]["ShellURL"];

            accessControlType = configData["AccessControl"]["AccessControlType"];

            // filled before they replace the fields, so a reader never sees a half-filled one
            Dictionary<string, string> navigation = new Dictionary<string,string>();
            if (configData[navigationSection] != null)
                foreach (KeyData keyData in configData[navigationSection])
                    navigation.Add(keyData.KeyName, keyData.Value);
            this.navigation = navigation;

            Dictionary<string, string> products = new Dictionary<string, string>();
            if (configData[productsSection] != null)
                foreach (KeyData keyData in configData[productsSection])
                    products.Add(keyData.KeyName, keyData.Value);
            this.products = products;



            // UtcNow matches the UTC write time read in NeedReload, and taking it after parsing
            // means an unchanged file is not reloaded again.
            loadTime = DateTime.UtcNow;
        }

        private string IniFilePath()
        {
            string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory), filePath = Path.Combine(basePath, configFileName);

            // Climbs one ".." at a time for at most ten levels; if the file is never found, the
            // last path tried is returned even though no file exists there.
            for (int i = 0; i < 10 && !File.Exists(filePath); i++)
            {
                basePath = Path.Combine(basePath, "..");
                filePath = Path.Combine(basePath, configFileName);
            }

            return filePath;
        }

        private DateTime loadTime;
        public bool NeedReload()
        {
            // GetLastWriteTimeUtc returns a fixed early date for a missing file, so a file that
            // disappears never triggers a reload.
            return File.GetLastWriteTimeUtc(IniFilePath()) > loadTime;
        }

        /// <summary>
        /// Reloads unconditionally; the wrapper calls it only after NeedReload reports a newer
        /// file.
        /// </summary>
        public void Reload()
        {
            doLoadFromIni(IniFilePath());
        }

        public AppsServerConfig()
        {
            Reload();
        }

        public string ConnectionString()
        {
            // Only the FIREBIRD type is handled, in any letter case; any other DbType, including
            // an empty one, throws.
            switch (DbType.ToUpper())
            {
                // Builds an entity connection string whose quoted inner provider string takes its
                // data source from DbLocation, its initial catalog from DbFilePath and its
                // credentials from DbUserName and DbPassword.
                case "FIREBIRD": return "metadata=res://*/Data.DataModel.csdl|res://*/Data.DataModel.ssdl|res://*/Data.DataModel.msl;provider=FirebirdSql.Data.FirebirdClient;provider connection string=\"character set=UTF8;data source=" + DbLocation + ";initial catalog=" + DbFilePath + ";user id=" + DbUserName + ";password=" + DbPassword + '"';
                default: throw new Exception(string.Format("Unknown database type '{0}' in config file", DbType));
            }
        }

        /// <summary>
        /// Starts at the directory holding the database file and appends the subfolders in order;
        /// for example, DbFilePath C:\Db\main.fdb with "logs" and "Web" gives C:\Db\logs\Web.
        /// </summary>
        public string GetDataPath(params string[] subFolders)
        {
            string[] paths = new string[subFolders.Length + 1];

            // With no subfolders, the result is just this directory.
            paths[0] = Path.GetDirectoryName(dbFilePath);
            subFolders.CopyTo(paths, 1);

            return Path.Combine(paths);
        }
    }
}
