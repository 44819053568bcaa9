/*
 * Shared string constants for the snapshot administration pages: inline client-side script for
 * buttons, button captions, a placeholder dropdown entry, one error message per entity and
 * operation, query string keys that carry entity identifiers between pages, and SQL batch
 * keywords. Every member is a compile-time const, so its value is copied into each assembly that
 * uses it.
 */
using System;
using Microsoft.SharePoint;

namespace Landetor.PS.Snapshots.Class {
    public static class Constants {
        /// <summary>
        /// Format string whose {0} takes a URL: String.Format with "Edit.aspx" gives
        /// "window.location.href = 'Edit.aspx'; return;". The trailing return leaves the inline
        /// handler, so any script placed after it does not run.
        /// </summary>
        public const String BUTTON_ON_CLIENT_CLICK_TEMPLATE = "window.location.href = '{0}'; return;";
        /// <summary>
        /// Returns early when the user dismisses the confirm dialog, so script placed after it is
        /// skipped. Confirming falls through to that script.
        /// </summary>
        public const String BUTTON_ON_CLIENT_CLICK_AREYOUSURE = "if (!confirm('Are you sure?')) return;";
        public const String BUTTON_LABEL_CLOSE = "Close";
        public const String BUTTON_LABEL_CANCEL = "Cancel";

        /// <summary>
        /// Text of the entry that stands for "no selection" in a dropdown list.
        /// </summary>
        public const String DROPDOWNLIST_EMPTY_ITEM = "[None]";

        /// <summary>
        /// Messages shown when an operation on an entity fails, grouped by entity type: save,
        /// delete and, where offered, enable and disable.
        /// </summary>
        public const String ERROR_SAVING_DATASET = "An error occurred attempting to save a Dataset.";
        public const String ERROR_DELETING_DATASET = "A error occurred when attempting to delete a Dataset.";
        public const String ERROR_ENABLE_DATASET = "An error occurerd trying to enable this DataSet";
        public const String ERROR_DISABLE_DATASET = "An error occurerd trying to disable this DataSet";

        public const String ERROR_SAVING_DATASOURCE = "A error occurred attempting to save a Data Source.";
        public const String ERROR_DELETING_DATASOURCE = "A error occurred when attempting to delete a Data Source.";

        public const String ERROR_SAVING_INDEX = "A error occurred attempting to save an Index.";
        public const String ERROR_DELETING_INDEX = "An error occurred when attempting to delete an Index.";
        public const String ERROR_ENABLING_INDEX = "An error occurred when trying to enable an Index";
        public const String ERROR_DISABLING_INDEX = "An error occurred when trying to disable an Index";
        
        public const String ERROR_SAVING_SCHEDULE = "A error occurred attempting to save a Schedule.";
        public const String ERROR_DELETING_SCHEDULE = "An error occurred when attempting to delete a Schedule.";
        public const String ERROR_ENABLING_SCHEDULE = "An error occurred when attempting to enable a schedule";
        public const String ERROR_DISABLING_SCHEDULE = "An error occurred when attempting to disable the schedule";

        public const String ERROR_SAVING_STORAGE = "A error occurred attempting to save a Storage Database.";
        public const String ERROR_DELETING_STORAGE = "A error occurred when attempting to delete a Storage Database.";

        public const String ERROR_SAVING_MANAGED_ACCOUNT = "An error occurred attempting to save a Managed Account.";
        public const String ERROR_DELETE_MANAGED_ACCOUNT = "A error occurred attempting to delete a Managed Account.";

        public const String ERROR_SAVING_INSTANCE = "A error occurred attempting to save a Snapshot Instance.";
        public const String ERROR_DELETING_INSTANCE = "A error occurred when attempting to delete a Snapshot Instance.";
        
        public const String ERROR_SAVING_TEMPLATE = "A error occurred attempting to save a Template.";
        public const String ERROR_DELETE_TEMPLATE = "A error occurred when attempting to delete a Template.";
        public const String ERROR_ENABLE_TEMPLATE = "A error occurred when attempting to enable the Template.";
        public const String ERROR_DISABLING_TEMPLATE = "A error occurred when attempting to disable the Template.";

        /// <summary>
        /// Query string parameter names that carry the identifier of the chosen entity to another
        /// page. The page that builds a link and the page that reads it must use the same key.
        /// </summary>
        public const String QUERYSTRING_SNAPSHOTCREDENTIALUID = "SnapshotCredentialUID";
        public const String QUERYSTRING_SNAPSHOTDATASOURCEUID = "SnapshotDataSourceUID";
        public const String QUERYSTRING_SNAPSHOTDATASETUID = "SnapshotDataSetUID";
        public const String QUERYSTRING_SNAPSHOTINDEXUID = "SnapshotIndexUID";
        public const String QUERYSTRING_SNAPSHOTINSTANCEUID = "SnapshotInstanceUID";
        public const String QUERYSTRING_SNAPSHOTTEMPLATEUID = "SnapshotTemplateUID";
        public const String QUERYSTRING_SNAPSHOTSCHEDULEUID = "SnapshotScheduleUID";
        public const String QUERYSTRING_SNAPSHOTSTORAGEUID = "SnapshotStorageUID";

        /// <summary>
        /// GO separates batches for SQL client tools and is not itself a T-SQL statement, so text
        /// containing it cannot run as a single command.
        /// </summary>
        public const String COMMON_SQL_BEGIN = "BEGIN";
        public const String COMMON_SQL_END = "END";
        public const String COMMON_SQL_GO = "GO";
    }
}
