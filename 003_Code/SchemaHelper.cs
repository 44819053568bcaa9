/*
 * Lets derived schema classes create or remove a SharePoint generic list by title and add fields
 * by name. Each step checks for the list or field first, so calling it again creates no
 * duplicates.
 */
using System;

using Microsoft.SharePoint;

namespace Landetor.SPF.LicenseManager
{
    internal abstract class SchemaHelper
    {
        protected static SPList EnsureCustomListExists(SPWeb web, string title, string description)
        {
            SPList list = web.Lists.TryGetList(title);
            if (list == null)
            {
                // Lists.Add returns the new list's ID, which the indexer then resolves to the
                // SPList.
                list = web.Lists[web.Lists.Add(title, description, SPListTemplateType.GenericList)];
            }
            return list;
        }

        protected static void EnsureFieldOnList(SPList list, string fieldName, bool required, SPFieldType type)
        {
            if (!list.Fields.ContainsField(fieldName))
            {
                list.Fields.Add(fieldName, type, required);
                list.Update();
            }
        }

        protected static void DeleteList(SPWeb web, string title)
        {
            SPList list = web.Lists.TryGetList(title);
            if (list != null)
            {
                list.Delete();
            }
        }
    }
}
