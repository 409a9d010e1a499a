namespace BelveNex.Plugins.Crm.Data
{
    /// <summary>
    /// One attribute row of the Create and Update Entity activities.
    /// </summary>
    public class Attribute
    {
        public string LogicalName { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
