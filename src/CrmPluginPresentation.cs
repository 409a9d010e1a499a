/*
 * Declares the WPF presentation of CrmPlugin, with a fixed COM identity and an automatic dual
 * interface; it adds nothing to AmPresentation.
 */
using BelveNex.Plugins.UI;
using BelveNex.Plugins.UI.WPF;
using System;
using System.Runtime.InteropServices;

namespace BelveNex.Plugins.Crm.UI
{
    [Guid("2FCE5DD5-5F54-4A9A-B17C-DD85FFBE05B2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Plugins.PluginAttribute(DefinedBy = typeof (CrmPlugin))]
    [PluginPresentationAttribute(Ui = typeof(WpfUi))]
    public class CrmPluginPresentation : AmPresentation
    {
        #region Constructors

        public CrmPluginPresentation()
        {
            
        }

        #endregion
    }
}
