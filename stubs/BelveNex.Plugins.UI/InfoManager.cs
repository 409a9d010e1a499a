// Stand-in for the host's BelveNex.Utilities.v11: where the host keeps its settings.
namespace BelveNex.Utilities.v11
{
    public static class InfoManager
    {
        /// <summary>The current user's key that holds the saved CRM connections, one subkey each.</summary>
        public static string GetCRMConnectionRegistryPath()
        {
            return @"Software\BelveNex\Plugins\Crm\Connections\";
        }
    }
}
