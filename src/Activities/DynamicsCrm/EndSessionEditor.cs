/*
 * Edits an end-session activity whose only checked input is the session named in cmbSession.
 * Validation fails when the combo box text is empty. Loading an activity expands the general
 * section.
 */
using System;

using BelveNex.Plugins;
using BelveNex.Plugins.Crm.Activities.DynamicsCrm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;

using BelveNex.Plugins.UI;

namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm
{
    /// <summary>
    /// Interaction logic for EndSessionEditor
    /// </summary>
    [ActivityPresentation(Presents = typeof(EndSessionActivity), AutowireBinder = true)]
    public partial class EndSessionEditor : Plugins.UI.WPF.ActivityPropertyPane
    {

        /// <summary>
        /// PROPERTIES
        /// </summary>
        public EndSessionBinder Binder
        {
            // The as operator yields null when the DataContext is not an EndSessionBinder.
            get { return DataContext as EndSessionBinder; }
            set { DataContext = value; }
        }


        public EndSessionEditor()
        {
            InitializeComponent();

            this.ActivityChanged += new ActivityChangedEventHandler(EndSessionEditor_ActivityChanged);
            this.ActivityChanging += new ActivityChangingEventHandler(EndSessionEditor_ActivityChanging);
            this.ActivityValidating += new ActivityValidateEventHandler(EndSessionEditor_ActivityValidating);
        }


        private void EndSessionEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {
            // Preset to false so that a failed check returns with the activity invalid.
            args.IsValid = false;
            // Checks the combo box's Text, so a typed session name passes as well as a picked one.
            if (!Validate(cmbSession, !String.IsNullOrEmpty(cmbSession.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingSession)) return;
            args.IsValid = true;

        }

        private void EndSessionEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {
    
            AmlParam Parameters = args.Parameters;
          
                    


        }

        private void EndSessionEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {
    
            AmlParam Parameters = args.Parameters;
            
            // Expands expGeneral every time an activity is loaded into the pane.
            expGeneral.IsExpanded = true;
                

        }

  
    }


}
