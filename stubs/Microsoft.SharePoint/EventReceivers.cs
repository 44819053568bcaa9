// Stand-in for SharePoint's list event receivers (Microsoft.SharePoint): the receivers bound to a list, and the run of
// ItemAdding (whose AfterProperties become the new item's values) and ItemAdded when a new item is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// When an item is first saved, the list raises its bound ItemAdding receivers, copies whatever
    /// they left in AfterProperties into the item, saves the item, and then raises ItemAdded with
    /// the saved item read back. A thread that has switched event firing off skips both runs.
    /// </summary>
    public enum SPEventReceiverType { ItemAdding = 1, ItemAdded = 10001 }

    public enum SPEventReceiverSynchronization { Synchronous = 1 }

    public class SPEventReceiverDefinition
    {
        readonly SPEventReceiverDefinitionCollection mCollection;

        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection collection) { mCollection = collection; }

        public string Name { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public SPEventReceiverType Type { get; set; }
        public int SequenceNumber { get; set; }
        public SPEventReceiverSynchronization Synchronization { get; set; }

        public void Update() { mCollection.Bind(this); }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        readonly List<SPEventReceiverDefinition> mDefinitions = new List<SPEventReceiverDefinition>();

        /// <summary>A new definition, bound to the list by its Update().</summary>
        public SPEventReceiverDefinition Add() { return new SPEventReceiverDefinition(this); }

        internal void Bind(SPEventReceiverDefinition definition)
        {
            lock (mDefinitions) { if (!mDefinitions.Contains(definition)) mDefinitions.Add(definition); }
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { lock (mDefinitions) { return mDefinitions.ToList().GetEnumerator(); } }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class SPEventReceiverBase
    {
        [ThreadStatic] static bool mFiringDisabled;

        internal static bool FiringEnabled { get { return !mFiringDisabled; } }

        /// <summary>Off: changes made on this thread raise no events.</summary>
        protected bool EventFiringEnabled { get { return !mFiringDisabled; } set { mFiringDisabled = !value; } }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
    }

    public class SPItemEventDataCollection
    {
        readonly Dictionary<string, object> mValues;

        internal SPItemEventDataCollection(Dictionary<string, object> values) { mValues = values; }

        public object this[string fieldName]
        {
            get { object value; return mValues.TryGetValue(fieldName, out value) ? value : null; }
            set { mValues[fieldName] = value; }
        }
    }

    public class SPItemEventProperties
    {
        internal SPItemEventProperties(SPList list, Dictionary<string, object> afterValues)
        {
            List = list;
            AfterProperties = new SPItemEventDataCollection(afterValues);
        }

        public SPList List { get; }
        public SPListItem ListItem { get; internal set; }
        public SPItemEventDataCollection AfterProperties { get; }
    }

    public partial class SPList
    {
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();

        /// <summary>A new item: the ItemAdding receivers in sequence (their AfterProperties are the values saved), the item, then the ItemAdded receivers.</summary>
        internal void Add(SPListItem item)
        {
            var afterValues = new Dictionary<string, object>(item.Values);
            var properties = new SPItemEventProperties(this, afterValues);
            var firing = SPEventReceiverBase.FiringEnabled;
            if (firing) Raise(SPEventReceiverType.ItemAdding, r => r.ItemAdding(properties));
            foreach (var value in afterValues) item.Values[value.Key] = value.Value;
            Save(item);
            properties.ListItem = GetItemById(item.ID);
            if (firing) Raise(SPEventReceiverType.ItemAdded, r => r.ItemAdded(properties));
        }

        void Raise(SPEventReceiverType type, Action<SPItemEventReceiver> run)
        {
            // Every receiver runs synchronously inside Add, whatever its Synchronization says,
            // unlike SharePoint, which runs ItemAdded receivers asynchronously unless they are set
            // to synchronous.
            foreach (var definition in EventReceivers.Where(d => d.Type == type).OrderBy(d => d.SequenceNumber))
            {
                run((SPItemEventReceiver)Activator.CreateInstance(System.Reflection.Assembly.Load(definition.Assembly).GetType(definition.Class, true)));
            }
        }
    }
}
