/*
 * Stores a site collection's connection settings for its configuration database as XML in the root
 * web's property bag, under one fixed property name. Load reads and deserializes the settings
 * under elevated privileges, and Save serializes the current object back. XmlIgnore keeps Password
 * itself out of the XML, so only EncryptedPassword is written and read.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// The connection to the configuration database of a site collection, kept in its root web's property bag (the password encrypted).
    /// </summary>
    [Serializable()]
    public class ConfigConnectionItem
    {
        private const string mstrPROPERTY_NAME = "Landetor.PS.Snapshots.ConfigConnectionItem";

        public string SQLServerName { get; set; }
        public string SQLDatabaseName { get; set; }
        public bool WindowsIntegratedSecurity { get; set; }
        public string UserName { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        /// <summary>
        /// XML serialization goes through this property, so deserializing it also sets Password. A
        /// null or empty value maps to an empty string in both directions.
        /// </summary>
        public string EncryptedPassword
        {
            get { return string.IsNullOrEmpty(Password) ? string.Empty : new UnSecuredCredential().EncryptPassword(Password); }
            set { Password = string.IsNullOrEmpty(value) ? string.Empty : new UnSecuredCredential().DecryptPassword(value); }
        }

        /// <summary>
        /// Returns the site collection's saved connection, or null when none was saved.
        /// </summary>
        public static ConfigConnectionItem Load(SPSite site)
        {
            ConfigConnectionItem configConnectionItem = null;

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // A new SPSite is opened by ID inside the elevated delegate so that the elevated
                // identity applies. The caller's site object keeps the caller's own context.
                using (SPSite elevatedSite = new SPSite(site.ID))
                {
                    configConnectionItem = (ConfigConnectionItem)Conversion.XMLToObject(Convert.ToString(elevatedSite.RootWeb.AllProperties[mstrPROPERTY_NAME]), typeof(ConfigConnectionItem));
                }
            });

            return configConnectionItem;
        }

        public void Save(SPSite site)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The site is reopened elevated for the same reason as in Load, so that users who
                // cannot edit the root web can still save the settings.
                using (SPSite elevatedSite = new SPSite(site.ID))
                {
                    SPWeb rootWeb = elevatedSite.RootWeb;
                    // This lets Update succeed without form-digest validation, for example when
                    // Save is called during a GET request.
                    rootWeb.AllowUnsafeUpdates = true;
                    rootWeb.AllProperties[mstrPROPERTY_NAME] = Conversion.NullToXML(this);
                    rootWeb.Update();
                }
            });
        }
    }
}
