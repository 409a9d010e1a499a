/*
 * Edits the properties of a session-creation activity by delegating loading, saving and validation
 * to the embedded sessionControl. The constructor hooks three pane events. When an activity is
 * shown, its parameters are loaded into the control. When it is being changed, the control writes
 * back into the same parameter set. Validation passes only if the control's own Validate succeeds.
 */
using System.Collections.Generic;

using BelveNex.Plugins;
using BelveNex.Plugins.Crm.Activities.DynamicsCrm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;

using BelveNex.Plugins.UI;

namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm
{
    /// <summary>
    /// Interaction logic for CreateSessionEditor
    /// </summary>
    [ActivityPresentation(Presents = typeof(CreateSessionActivity), AutowireBinder = true)]
    public partial class CreateSessionEditor : Plugins.UI.WPF.ActivityPropertyPane
    {

        public Dictionary<string, string> OrganizationNames;


        /// <summary>
        /// PROPERTIES
        /// </summary>
        public CreateSessionBinder Binder
        {
            // Returns null rather than throwing when DataContext holds some other type; setting it
            // replaces the DataContext that the XAML bindings read from.
            get { return DataContext as CreateSessionBinder; }
            set { DataContext = value; }
        }


        public CreateSessionEditor()
        {
            InitializeComponent();

            sessionControl.ActivePane = this;
            
            this.ActivityChanged += new ActivityChangedEventHandler(CreateSessionEditor_ActivityChanged);
            this.ActivityChanging += new ActivityChangingEventHandler(CreateSessionEditor_ActivityChanging);
            this.ActivityValidating += new ActivityValidateEventHandler(CreateSessionEditor_ActivityValidating);
        }


        private void CreateSessionEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {
            // IsValid starts false so that the early return below leaves the activity invalid; it
            // becomes true only after the control's check passes.
            args.IsValid = false;

            if (!sessionControl.Validate()) return;

            args.IsValid = true;

        }

        private void CreateSessionEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {
    
            AmlParam Parameters = args.Parameters;
            sessionControl.Save(Parameters);

        }

        private void CreateSessionEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {
    
            AmlParam Parameters = args.Parameters;
            sessionControl.Load(Parameters);
                

        }


  
    }


}
