/*
 * Holds the fields of each Dynamics CRM activity pane as bindable properties, one binder per
 * activity. All of them except EndSessionBinder derive from ServerControlBinder, itself a
 * CreateSessionBinder. Besides their own fields, each therefore carries every connection field of
 * the Create Session pane and the Provider choice, along with the password encryption that
 * CreateSessionBinder adds to Load and Save.
 */
using System.Collections.ObjectModel;
using BelveNex.Plugins.UI.WPF;

namespace BelveNex.Plugins.Crm.Binders.DynamicsCrm
{
    /// <summary>
    /// Derives from ActivityBinder directly, so it has no connection fields; it names only the
    /// session to end.
    /// </summary>
    public class EndSessionBinder : ActivityBinder
    {
        public string Session { get; set; }
    }

    public class CreateEntityBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        public string ResultVariable { get; set; }
        /// <summary>
        /// Get-only and created with the binder, so the collection object is never replaced, and
        /// controls bound to it keep seeing the same instance as rows are added or removed.
        /// </summary>
        public ObservableCollection<Data.Attribute> Attribute { get; } = new ObservableCollection<Data.Attribute>();
    }

    public class UpdateEntityBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        public string EntityId { get; set; }
        /// <summary>
        /// Same get-only collection as on CreateEntityBinder, so the same binding holds.
        /// </summary>
        public ObservableCollection<Data.Attribute> Attribute { get; } = new ObservableCollection<Data.Attribute>();
    }

    public class GetEntityBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        public string EntityId { get; set; }
        public string ResultDataset { get; set; }
        /// <summary>
        /// AllColumns starts true and UseSpecifiedColumns false; nothing in the binder keeps the
        /// two from both being true.
        /// </summary>
        public bool AllColumns { get; set; } = true;
        public bool UseSpecifiedColumns { get; set; }
        public string SpecifiedColumns { get; set; }
    }

    public class ListEntityBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        /// <summary>
        /// Starts as Normal, the enum's first value.
        /// </summary>
        public QueryType QueryType { get; set; }
        public bool AllColumns { get; set; } = true;
        public bool UseSpecifiedColumns { get; set; }
        public string SpecifiedColumns { get; set; }
        /// <summary>
        /// Query is a plain string and is neither checked nor parsed here.
        /// </summary>
        public string Query { get; set; }
        public string ResultDataset { get; set; }
    }

    public class DeleteEntityBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        public string EntityId { get; set; }
    }

    public class DownloadAttachmentBinder : ServerControlBinder
    {
        public string EntityId { get; set; }
        public string Destination { get; set; }
        public bool OverwriteExistingFile { get; set; }
    }

    public class UploadAttachmentBinder : ServerControlBinder
    {
        public string Attachment { get; set; }
        public string MimeType { get; set; }
        public string EntityLogicalName { get; set; }
        public string EntityId { get; set; }
        public string ResultVariable { get; set; }
    }

    public class GetAuditDataBinder : ServerControlBinder
    {
        public string EntityLogicalName { get; set; }
        public string EntityId { get; set; }
        public string ResultDataset { get; set; }
    }

    public class StartWorkflowBinder : ServerControlBinder
    {
        public string WorkflowId { get; set; }
        public string EntityId { get; set; }
        public string ResultVariable { get; set; }
    }

    public class EnableDisableAuditBinder : ServerControlBinder
    {
        /// <summary>
        /// A string rather than an enum, starting as Enable; any other text is accepted here.
        /// </summary>
        public string AuditAction { get; set; } = "Enable";
        /// <summary>
        /// Organization and Entity are independent flags; the binder lets both be set at once.
        /// </summary>
        public bool Organization { get; set; }
        public bool Entity { get; set; }
        public string EntityLogicalName { get; set; }
    }
}
