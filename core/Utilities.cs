using System.Collections.Generic;

namespace BelveNex.Plugins.Crm.Core
{
    public static class Utilities
    {
        /// <summary>The authentication types, named as discovery reports the endpoint type.</summary>
        public static List<string> GetAuthTypes()
        {
            return new List<string> { "ActiveDirectory", "Federation", "LiveId", "OnlineFederation" };
        }

        /// <summary>The CRM attribute types, named as the client reports them.</summary>
        public static List<string> GetAttributeTypes()
        {
            return new List<string>
            {
                "BigInt", "Boolean", "CalendarRules", "Customer", "DateTime", "Decimal", "Double", "EntityName",
                "Integer", "Lookup", "ManagedProperty", "Memo", "Money", "Owner", "PartyList", "Picklist",
                "State", "Status", "String", "Uniqueidentifier", "Virtual"
            };
        }
    }
}
