namespace BelveNex.Plugins.Crm
{
    /// <summary>
    /// The Dynamics CRM plug-in, which the host finds through its presentation.
    /// </summary>
    public class CrmPlugin
    {
    }
}

namespace BelveNex.Plugins.Crm.Actions
{
    /// <summary>
    /// The Dynamics CRM action, which groups the activities below.
    /// </summary>
    public class DynamicsCrmAction
    {
    }
}
