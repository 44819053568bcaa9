/*
 * Keeps the notification settings as one JSON string under a single property name, through the
 * base class's property-bag methods. Load starts from defaults (false, null, 0) and overlays only
 * the properties present in the stored JSON, so any property missing there keeps its default.
 */
using Newtonsoft.Json;

namespace Landetor.SPF.LicenseManager
{
    /// <summary>
    /// The farm-wide licence expiry notification settings, kept in the farm property bag.
    /// </summary>
    public class SelvoBexSettings : SelvoBexBase
    {
        private const string mstrPROPERTY_NAME = "SelvoBexSettings";

        public bool SendExpiryNotifications { get; set; }
        public bool SendSelvoBexExpiryNotification { get; set; }
        public string SMTPServerName { get; set; }
        public string SMTPServerPort { get; set; }
        public string NotificationFromAddress { get; set; }
        public string ReplyAddress { get; set; }
        public int DaysBeforeExpiryToNotify { get; set; }
        public string ExpiryNotificationRecipients { get; set; }

        public static SelvoBexSettings Load()
        {
            var objSettings = new SelvoBexSettings();
            if (objSettings.PropertyExists(mstrPROPERTY_NAME))
            {
                JsonConvert.PopulateObject(objSettings.ReadProperty(mstrPROPERTY_NAME), objSettings);
            }
            return objSettings;
        }

        public void Save()
        {
            // Serializes the public properties, so a property added to this class is stored from
            // the next Save.
            SaveProperty(mstrPROPERTY_NAME, JsonConvert.SerializeObject(this));
        }
    }
}
