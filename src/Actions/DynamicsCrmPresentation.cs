using System;
using BelveNex.Plugins.UI;
using System.Drawing;
using BelveNex.Plugins;
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Plugins.Crm.Client;

namespace BelveNex.Plugins.Crm.UI.Actions
{
    using BelveNex.Plugins.Crm.Actions;

    /// <summary>
    /// This class defines the presentation of an Action under the context of the
    /// human user interface.
    /// </summary>
    [ActionPresentation(Presents = typeof(DynamicsCrmAction))]
    public class DynamicsCrmPresentation : ActionPresentation
    {
        /// <summary>
        /// 16 pixel icon for this action.
        /// </summary>
        public override Icon ActionIcon16
        {
            // Every icon size is cut from the same multi-size icon resource, so replacing that
            // resource changes all sizes at once.
            get { return IconHelper.GetSize16(Resources.Plugins.Crm.R.ActionDynamicsCRM); }
        }

        /// <summary>
        /// 32 pixel icon for this action.
        /// </summary>
        public override Icon ActionIcon32
        {
            get { return IconHelper.GetSize32(Resources.Plugins.Crm.R.ActionDynamicsCRM); }
        }

        /// <summary>
        /// 48 pixel icon for this action.
        /// </summary>
        public override Icon ActionIcon48
        {
            get { return IconHelper.GetSize48(Resources.Plugins.Crm.R.ActionDynamicsCRM); }
        }

        /// <summary>
        /// 64 pixel icon for this action.
        /// </summary>
        public override Icon ActionIcon64
        {
            get { return IconHelper.GetSize64(Resources.Plugins.Crm.R.ActionDynamicsCRM); }
        }

        /// <summary>
        /// Icon used for drop down box.
        /// </summary>
        public override Icon ActionIconCombo
        {
            get { return Resources.Plugins.Crm.R.ActionDynamicsCRM; }
        }

        /// <summary>
        /// xml for image source of the drawn icon.
        /// </summary>
        public override string VectorDrawingBrush
        {
            // An empty string means no vector drawing is supplied for this action.
            get { return string.Empty; }
        }
    }
}
