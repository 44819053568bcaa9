/*
 * Assigns counter values to new list items. Before an item is saved, ItemAdding puts the next seed
 * value into its pending properties for each counter column that has a seed and no value. After
 * the save, ItemAdded copies that pending value into the item wherever the stored column is still
 * empty. Event firing is switched off around these writes so the item updates raise no further
 * item events.
 */
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using Landetor.SPF.Fields.Utilities;

namespace Landetor.SPF.Fields.Counter.CounterFieldEventReceiver
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class CounterFieldEventReceiver : SPItemEventReceiver
    {
        public override void ItemAdding(SPItemEventProperties vobjProperties)
        {
            this.HandleCounterField(vobjProperties);
            // Counter values are set before the base call, so the item is saved with them.
            base.ItemAdding(vobjProperties);
        }

        public override void ItemAdded(SPItemEventProperties vobjProperties)
        {
            this.EventFiringEnabled = false;

            try
            {
                foreach (SPField spfField in vobjProperties.List.Fields)
                {
                    if (spfField.TypeAsString == "TAFieldCounter" && !string.IsNullOrEmpty((spfField as TAFieldCounter).SeedName))
                    {
                        SPListItem item = vobjProperties.ListItem;
                        // Only empty columns are filled, so a value that is already stored is
                        // kept.
                        if (string.IsNullOrEmpty(item[spfField.InternalName] as string))
                        {
                            item[spfField.InternalName] = vobjProperties.AfterProperties[spfField.InternalName];
                            // Each filled column triggers its own item.Update.
                            item.Update();
                        }
                    }
                }
            }
            finally
            {
                this.EventFiringEnabled = true;
            }

            base.ItemAdded(vobjProperties);
        }

        private void HandleCounterField(SPItemEventProperties vobjProperties)
        {
            foreach (SPField spfField in vobjProperties.List.Fields)
            {
                if (spfField.TypeAsString == "TAFieldCounter")
                {
                    this.SetCounterFieldValue((spfField as TAFieldCounter), vobjProperties);
                }
            }
        }

        private void SetCounterFieldValue(TAFieldCounter vspfSourceField, SPItemEventProperties vobjProperties)
        {
            this.EventFiringEnabled = false;

            try
            {
                // A value supplied with the new item is kept and no number is consumed. Otherwise
                // the text GetNextSeedValue returns becomes the column's value, including an
                // "error," message or an empty string.
                if (!string.IsNullOrEmpty(vspfSourceField.SeedName) && string.IsNullOrEmpty(vobjProperties.AfterProperties[vspfSourceField.InternalName] as string))
                {
                    string strNextValue = Class.Utility.TAFieldCounterUtility.GetNextSeedValue(vspfSourceField);
                    vobjProperties.AfterProperties[vspfSourceField.InternalName] = strNextValue;
                }
            }
            finally
            {
                this.EventFiringEnabled = true;
            }
        }
    }
}
