using System;
using System.Collections.Generic;
using BelveNex.Plugins.Crm.Constructs;

namespace BelveNex.Plugins.Crm.Client
{
    /// <summary>
    /// A connection to a CRM server: discover its organizations, connect to one, list its metadata.
    /// </summary>
    public abstract class CrmClient : IDisposable
    {
        public abstract DiscoverCrmConstruct Discover();

        public abstract void Connect();

        /// <summary>
        /// The entities when the name is empty, else that entity's attributes.
        /// </summary>
        public abstract List<ItemConstruct> GetAllMetadatas(string entityLogicalName);

        public abstract void Dispose();
    }
}
