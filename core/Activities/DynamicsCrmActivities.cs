// The activities that the property panes present. Each pane keeps its activity's parameters in the
// activity's AML markup through its binder.
namespace BelveNex.Plugins.Crm.Activities.DynamicsCrm
{
    public class CreateSessionActivity { }

    public class EndSessionActivity { }

    public class CreateEntityActivity { }

    public class GetEntityActivity { }

    public class ListEntityActivity { }

    public class UpdateEntityActivity { }

    public class DeleteEntityActivity { }

    public class DownloadAttachmentActivity { }

    public class UploadAttachmentActivity { }

    public class GetAuditDataActivity { }

    public class StartWorkflowActivity { }

    public class EnableDisableAuditActivity { }
}
