// Stand-in for SharePoint's field types (Microsoft.SharePoint): SPFieldText, custom properties, and custom field types,
// each created as the class its field type definition names (TEMPLATE\XML\fldtypes*.xml, read from beside this assembly),
// and the definitions themselves (SPWeb.FieldTypeDefinitionCollection).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPAddFieldOptions { Default = 0 }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public partial class SPField
    {
        public virtual string JSLink { get; set; }
        public bool ShowInVersionHistory { get; set; } = true;

        /// <summary>Custom properties are kept in the field's schema, shared by every instance of the field.</summary>
        public object GetCustomProperty(string propertyName)
        {
            object value;
            return Fields.CustomProperties(InternalName).TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetCustomProperty(string propertyName, object propertyValue)
        {
            Fields.CustomProperties(InternalName)[propertyName] = propertyValue;
        }

        public virtual void OnAdded(SPAddFieldOptions op) { }
    }

    public partial class SPFieldCollection
    {
        readonly Dictionary<string, Dictionary<string, object>> mCustomProperties = new Dictionary<string, Dictionary<string, object>>();
        static List<SPFieldTypeDefinition> mFieldTypes;
        static readonly object mFieldTypesLock = new object();

        internal Dictionary<string, object> CustomProperties(string internalName)
        {
            lock (mCustomProperties)
            {
                Dictionary<string, object> properties;
                if (!mCustomProperties.TryGetValue(internalName, out properties)) mCustomProperties[internalName] = properties = new Dictionary<string, object>();
                return properties;
            }
        }

        /// <summary>A new field of the type, not yet added: a custom type is its field type class (fields, typeName, displayName).</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            return Create(typeName, this, typeName, displayName) ?? new SPField(this, typeName, displayName);
        }

        /// <summary>Adds the field to the schema; the list's field is read back as its field type class (fields, internalName), and OnAdded runs on it.</summary>
        public string Add(SPField field)
        {
            var added = Create(field.TypeAsString, this, field.InternalName) ?? field;
            added.Id = field.Id;
            added.Title = field.Title;
            added.TypeAsString = field.TypeAsString;
            lock (mFields) { mFields.Add(added); }
            added.OnAdded(SPAddFieldOptions.Default);
            return added.InternalName;
        }

        /// <summary>The field type definitions of TEMPLATE\XML\fldtypes*.xml beside this assembly, read once.</summary>
        internal static List<SPFieldTypeDefinition> FieldTypeDefinitions()
        {
            lock (mFieldTypesLock)
            {
                if (mFieldTypes == null)
                {
                    var folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPField).Assembly.CodeBase).LocalPath), "TEMPLATE", "XML");
                    mFieldTypes = (Directory.Exists(folder) ? Directory.GetFiles(folder, "fldtypes*.xml") : new string[0])
                        .SelectMany(f => XDocument.Load(f).Root.Elements("FieldType")).Select(t => new SPFieldTypeDefinition(t)).ToList();
                }
                return mFieldTypes;
            }
        }

        static SPField Create(string typeName, params object[] args)
        {
            var definition = FieldTypeDefinitions().FirstOrDefault(d => d.TypeName == typeName);
            return definition == null ? null : (SPField)Activator.CreateInstance(Type.GetType(definition.FieldTypeClass, true), args);
        }
    }

    public class SPFieldTypeDefinition
    {
        internal SPFieldTypeDefinition(XElement fieldType)
        {
            Func<string, string> field = name => fieldType.Elements("Field").Where(f => (string)f.Attribute("Name") == name).Select(f => f.Value.Trim()).FirstOrDefault();
            TypeName = field("TypeName");
            TypeDisplayName = field("TypeDisplayName");
            FieldTypeClass = field("FieldTypeClass");
            FieldEditorUserControl = field("FieldEditorUserControl");
        }

        public string TypeName { get; }
        public string TypeDisplayName { get; }
        public string FieldTypeClass { get; }
        public string FieldEditorUserControl { get; }
    }

    public partial class SPWeb
    {
        public List<SPFieldTypeDefinition> FieldTypeDefinitionCollection { get { return SPFieldCollection.FieldTypeDefinitions(); } }
    }
}
