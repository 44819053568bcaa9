/*
 * Defines a SharePoint text field type for counters, plus a small helper that reports and
 * registers the product's license state. Each field instance loads its three custom properties
 * (seed name, seed scope, user-editable flag) into a per-instance dictionary on construction, and
 * it also makes sure the parent list has the item adding and item added event receivers. Property
 * writes go to that dictionary. While IsNew is set they are also parked in a static dictionary
 * keyed by request context, list and property name, and a later non-new instance picks each one up
 * once. Update pushes the dictionary into the base field before saving, and OnAdded calls Update
 * so the values are persisted when the field is created.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Landetor.SPF.Fields.Counter.Class.Utility;
using Landetor.SPF.Fields.Utilities;
using System.Reflection;
using System.Threading;

namespace Landetor.SPF.Fields.Counter
{
    /// <summary>
    /// Wraps the licensing product object built from this assembly; each method creates a fresh
    /// one, so the helper keeps no state between calls.
    /// </summary>
    public class LicenseHelper
    {
        /// <summary>
        /// Returns the license state for this assembly. Any exception thrown while checking is
        /// logged and reported as LicenseState.Error, so callers get a state back instead of an
        /// exception.
        /// </summary>
        public LicenseManager.LicenseState GetLicenseState()
        {
            var landetorProduct = new LicenseManager.SelvoBexProduct(this.GetType().Assembly);
            try
            {
                return landetorProduct.CheckProductLicenseState();

            }
            catch (Exception ex)
            {
                LicenseManager.ULSLoggingService.LogError(ex);
                return LicenseManager.LicenseState.Error;
            }

        }

        /// <summary>
        /// Registers the product for this assembly with a fixed version string; exceptions are not
        /// caught here and reach the caller.
        /// </summary>
        internal void RegisterAppInstall()
        {
            var landetorProduct = new LicenseManager.SelvoBexProduct(this.GetType().Assembly);
            landetorProduct.RegisterSelvoBexProduct("2016.0.5");
        }

        /// <summary>
        /// Counterpart of RegisterAppInstall that unregisters the product; exceptions also
        /// propagate to the caller.
        /// </summary>
        internal void RegisterAppUninstall()
        {
            var landetorProduct = new LicenseManager.SelvoBexProduct(this.GetType().Assembly);
            landetorProduct.UnregisterSelvoBexProduct();
        }

    }

    public class TAFieldCounter : SPFieldText
    {
        private const string mstrCUSTOM_PROPERTY_SeedName = "SeedName";
        private const string mstrCUSTOM_PROPERTY_SeedScope = "SeedScope";
        private const string mstrCUSTOM_PROPERTY_UserEditable = "UserEditable";

        /// <summary>
        /// Fixed list of property names that InitProperties loads and SaveProperties writes back; a
        /// property not in this array is never copied to or from the base field.
        /// </summary>
        private static string[] CustomPropertyNames = { mstrCUSTOM_PROPERTY_SeedName, mstrCUSTOM_PROPERTY_SeedScope, mstrCUSTOM_PROPERTY_UserEditable };

        /// <summary>
        /// Shared by all instances and threads and guarded by lock in the property accessors. It
        /// holds values written while IsNew is true, keyed by GetCacheKey, until a non-new instance
        /// reads and removes them.
        /// </summary>
        private static Dictionary<string, string> CustomPropertiesForNewFields = new Dictionary<string, string>();

        /// <summary>
        /// Per-instance copy of the custom properties. Every name in CustomPropertyNames is present
        /// after construction, which GetCustomProperty relies on because the dictionary indexer
        /// throws KeyNotFoundException for an unknown key.
        /// </summary>
        private Dictionary<string, string> CustomProperties = new Dictionary<string, string>();
        private static System.Threading.Mutex mobjMethodLocker = new System.Threading.Mutex();

        private bool _IsNew;
        /// <summary>
        /// Two script paths separated by a pipe; the JSLink getter returns this text lowercased.
        /// </summary>
        private string mstrJSLinkUrl = "~site/_layouts/15/Landetor.SPF.Fields.Counter/jquery-1.11.2.min.js|~site/_layouts/15/Landetor.SPF.Fields.Counter/TAFieldCounter.js";

        public TAFieldCounter(SPFieldCollection fields, string name)
            : base(fields, name)
        {
            // Properties are loaded before the receivers are registered; AddEventReceivers reads
            // ParentList and does nothing when the field has no parent list.
            InitProperties();
            AddEventReceivers(this);
        }

        public TAFieldCounter(SPFieldCollection fields, string typename, string name)
            : base(fields, typename, name)
        {
            InitProperties();

            AddEventReceivers(this);
        }

        public override string JSLink
        {
            get
            {
                // The getter lowercases the stored value, so a value assigned through the setter
                // reads back in lower case; base.JSLink is never read here.
                return this.mstrJSLinkUrl.ToLower();
            }

            set
            {
                // Both assignments are needed: base.JSLink keeps the platform's copy, and the
                // field keeps what the getter returns.
                base.JSLink = value;
                this.mstrJSLinkUrl = value;
            }
        }

        /// <summary>
        /// Does the Counter Increase only or can it be edited by a user?
        /// </summary>
        public bool UserEditable
        {
            get 
            { 
                // Stored as a string: true is saved as "True" and read back through NullToBoolean,
                // which also accepts "1", "on", "0" and empty text; a missing value gives false.
                return Utilities.Conversion.NullToBoolean(this.GetCustomProperty(mstrCUSTOM_PROPERTY_UserEditable), false); 
            }
            set 
            { 
                this.SetCustomProperty(mstrCUSTOM_PROPERTY_UserEditable, value); 
            }
        }

        /// <summary>
        /// What is the seed name for thie Counter Field?
        /// </summary>
        public string SeedName
        {
            get 
            {
                // Gives an empty string when the property was never set.
                return Utilities.Conversion.NullToString(this.GetCustomProperty(mstrCUSTOM_PROPERTY_SeedName), string.Empty); 
            }
            set 
            { 
                this.SetCustomProperty(mstrCUSTOM_PROPERTY_SeedName, value); 
            }
        }

        public string SeedScope
        {
            get 
            { 
                // The value only needs to start with a scope name, because GetSeedScope matches by
                // prefix.
                return Utilities.Conversion.NullToString(this.GetCustomProperty(mstrCUSTOM_PROPERTY_SeedScope), string.Empty); 
            }
            set 
            { 
                this.SetCustomProperty(mstrCUSTOM_PROPERTY_SeedScope, value); 
            }
        }

        /// <summary>
        /// Builds the seed key by appending SeedName to the utility's prefix for the scope and
        /// lowercasing the result, so two seed names that differ only in case give the same key. It
        /// requires ParentList to be set, and GetSeedScope throws ApplicationException first if the
        /// scope text matches no known scope.
        /// </summary>
        public string GetSeedKey()
        {
            SPScope enmScope = this.GetSeedScope();
            string strSeedKeyPrefix = TAFieldCounterUtility.GetSeedKeyPrefix(enmScope, this.ParentList, this.ParentList.ParentWeb);
            switch (enmScope)
            {
                case SPScope.List:
                    return (strSeedKeyPrefix + this.SeedName).ToLower();
                case SPScope.Web:
                    return (strSeedKeyPrefix + this.SeedName).ToLower();
                case SPScope.SiteCollection:
                    return (strSeedKeyPrefix + this.SeedName).ToLower();
                default:
                    throw new NotSupportedException("Scope " + enmScope.ToString() + " is not supported.");
            }
        }

        /// <summary>
        /// Matches SeedScope by prefix against the enum member names in the order List, Web,
        /// SiteCollection. For example "Web" or "Web:abc" gives Web, while an empty or unknown
        /// value throws ApplicationException. StartsWith here is case-sensitive, so "web" is
        /// rejected.
        /// </summary>
        public SPScope GetSeedScope()
        {
            string strSeedScope = this.SeedScope;
            if (strSeedScope.StartsWith(SPScope.List.ToString()))
            {
                return SPScope.List;
            }
            if (strSeedScope.StartsWith(SPScope.Web.ToString()))
            {
                return SPScope.Web;
            }
            if (strSeedScope.StartsWith(SPScope.SiteCollection.ToString()))
            {
                return SPScope.SiteCollection;
            }
            throw new ApplicationException("SeedScope of the Counter Field is invalid.");
        }

        /// <summary>
        /// Singleton Method Locker
        /// </summary>
        public static System.Threading.Mutex MethodLocker
        {
            get
            {
                // The static initializer already creates the mutex, so a new one is created here
                // only if the field is null.
                if (mobjMethodLocker == null)
                {
                    mobjMethodLocker = new System.Threading.Mutex();
                }
                return mobjMethodLocker;
            }
            private set
            {
            }
        }

        #region Update the Field
        public override void Update()
        {
            // Properties must be copied into the base field before base.Update persists it;
            // reversing the order would save the previous values.
            this.SaveProperties();
            base.Update();
        }
        #endregion

        #region Methods
        public static void AddEventReceivers(SPField vField)
        {
            SPList splParentList = vField.ParentList;

            string strAssemblyName = Assembly.GetExecutingAssembly().GetName().FullName;
            // Both receivers point at the same handler class in this assembly. ItemAdding
            // (sequence 1001) runs before the item is saved and ItemAdded (1002) after it, both
            // synchronously.
            TAFieldCounter.AddEventReceiver(
                splParentList,
                strAssemblyName,
                "Landetor.SPF.Fields.Counter.CounterFieldEventReceiver.CounterFieldEventReceiver",
                "Counter Field Adding",
                SPEventReceiverType.ItemAdding,
                1001,
                SPEventReceiverSynchronization.Synchronous);

            TAFieldCounter.AddEventReceiver(
                splParentList,
                strAssemblyName,
                "Landetor.SPF.Fields.Counter.CounterFieldEventReceiver.CounterFieldEventReceiver",
                "Counter Field Added",
                SPEventReceiverType.ItemAdded,
                1002,
                SPEventReceiverSynchronization.Synchronous);
        }

        /// <summary>
        /// Adds one receiver definition to the list unless one with the same name already exists,
        /// so constructing many field objects does not create duplicates. Matching is by name only,
        /// so an existing definition with that name is left as it is, even if its type or class
        /// differs. The work runs elevated, and any exception is logged and swallowed, leaving the
        /// list without the receiver.
        /// </summary>
        public static void AddEventReceiver(
            SPList vsplParentList,
            string vstrAssembly,
            string vstrClass,
            string vstrName,
            SPEventReceiverType vSPEventReceiverType,
            int vintSequence,
            SPEventReceiverSynchronization vSPEventReceiverSynchronization)
        {
            try
            {
                if (vsplParentList != null)
                {
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        bool blnReceiverFound = false;
                        foreach (SPEventReceiverDefinition speExistingDefinition in vsplParentList.EventReceivers)
                        {
                            if (speExistingDefinition.Name == vstrName)
                            {
                                blnReceiverFound = true;
                                break;
                            }
                        }

                        if (!blnReceiverFound)
                        {
                            if (SPContext.Current.Web != null)
                            {
                                // Unsafe updates are allowed on the current web around the
                                // definition's Update call and switched off again afterwards.
                                SPContext.Current.Web.AllowUnsafeUpdates = true;
                            }

                            SPEventReceiverDefinition speReceiverDefinition = vsplParentList.EventReceivers.Add();
                            speReceiverDefinition.Assembly = vstrAssembly;
                            speReceiverDefinition.Class = vstrClass;
                            speReceiverDefinition.Name = vstrName;
                            speReceiverDefinition.Type = vSPEventReceiverType;
                            speReceiverDefinition.SequenceNumber = vintSequence;
                            speReceiverDefinition.Synchronization = vSPEventReceiverSynchronization;
                            speReceiverDefinition.Update();

                            if (SPContext.Current.Web != null)
                            {
                                SPContext.Current.Web.AllowUnsafeUpdates = false;
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ULSLoggingService.LogError(ex.ToString());
            }
        }
        #endregion

        public override void OnAdded(SPAddFieldOptions op)
        {
            // Update runs after base.OnAdded so the values held in the dictionaries are written to
            // the newly added field.
            base.OnAdded(op);

            // Save Offline Properties
            this.Update();
        }

        #region The Properties Save and Load Concept - Start

        /// <summary>
        /// Is the field being created or being edited?  Or added to a view?
        /// </summary>
        public bool IsNew
        {
            get { return this._IsNew; }
            set { _IsNew = value; }
        }

        /// <summary>
        /// Initialize the custom field isntance with properties from the SPField instance.
        /// </summary>
        private void InitProperties()
        {
            // Get all the properties from the SPField.
            foreach (string strPropertyName in CustomPropertyNames)
            {
                // Reads through base.GetCustomProperty, bypassing this class's own accessor and
                // the shared dictionary; a missing property becomes an empty string.
                this.CustomProperties[strPropertyName] = Conversion.NullToString(base.GetCustomProperty(strPropertyName), string.Empty);
            }
        }

        /// <summary>
        /// Commit all field custom properties to the SPField.
        /// </summary>
        private void SaveProperties()
        {
            // Set all the properties from the internal custom property collection to the SPField base class.
            foreach (string strPropertyName in TAFieldCounter.CustomPropertyNames)
            {
                // Reads through this class's GetCustomProperty, so a value parked in the shared
                // dictionary is taken up before it is written to the base field.
                base.SetCustomProperty(strPropertyName, this.GetCustomProperty(strPropertyName));
            }
        }

        /// <summary>
        /// The key joins the current context's hash code, the parent list ID (or SITE when there is
        /// no list) and the property name, for example "&lt;hash&gt;_&lt;listId&gt;_SeedName".
        /// Without a context, a fixed prefix replaces the hash part. Instances share parked values
        /// only when all parts match.
        /// </summary>
        private string GetCacheKey(string propertyName)
        {
            if(SPContext.Current != null)
            {
                return SPContext.Current.GetHashCode().ToString() + "_" + (this.ParentList == null ? "SITE" : this.ParentList.ID.ToString()) + "_" + propertyName;
            }
            else
            {
                return "NoConext" + (this.ParentList == null ? "SITE" : this.ParentList.ID.ToString()) + "_" + propertyName;
            }
        }

        /// <summary>
        /// Hides the base method, so only calls made through a TAFieldCounter reference arrive
        /// here. The value is stored as a string, with null becoming empty, in the local dictionary
        /// and, while IsNew is true, also in the shared dictionary under this context's key.
        /// </summary>
        public new void SetCustomProperty(string propertyName, object propertyValue)
        {
            if (this.IsNew)
            {
                lock (CustomPropertiesForNewFields)
                {
                    CustomPropertiesForNewFields[this.GetCacheKey(propertyName)] = Conversion.NullToString(propertyValue, string.Empty);
                }
            }
            this.CustomProperties[propertyName] = Conversion.NullToString(propertyValue, string.Empty);
        }

        /// <summary>
        /// For a non-new instance, a value parked in the shared dictionary takes precedence: it is
        /// removed, copied into the local dictionary and returned, so the first such read consumes
        /// it. Otherwise the local value is returned, and a name outside CustomPropertyNames
        /// throws.
        /// </summary>
        public new object GetCustomProperty(string propertyName)
        {
            if (!this.IsNew)
            {
                lock (CustomPropertiesForNewFields)
                {
                    if (CustomPropertiesForNewFields.ContainsKey(this.GetCacheKey(propertyName)))
                    {
                        string retVal = CustomPropertiesForNewFields[this.GetCacheKey(propertyName)];
                        CustomPropertiesForNewFields.Remove(this.GetCacheKey(propertyName));
                        this.CustomProperties[propertyName] = retVal;
                        return retVal;
                    }
                }
            }
            return this.CustomProperties[propertyName];
        }

        #endregion The Properties Save and Load Concept - End
    }
}
