/*
 * Edits a start-workflow activity in a property pane. Validation requires a non-empty workflow id
 * box, entity id box and result-variable combo before it defers to the embedded server control.
 * That control saves its settings into the activity parameters while the activity is changing and
 * loads them back once it has changed, after which the expander is opened.
 */
using System.Windows;
using System.Windows.Controls;
using BelveNex.Plugins;
using BelveNex.Plugins.UI;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Plugins.UI.WPF.Controls;
using BelveNex.Plugins.Crm.UI.Controls;
using BelveNex.Plugins.Crm.Activities;
using BelveNex.Plugins.Crm.Activities.DynamicsCrm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Resources.Plugins.Crm;

namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm {
	/// <summary>
	/// Interaction logic for StartWorkflowEditor.xaml
	/// </summary>
	[ActivityPresentationAttribute(Presents = typeof(BelveNex.Plugins.Crm.Activities.DynamicsCrm.StartWorkflowActivity), AutowireBinder = true)]
	public partial class StartWorkflowEditor : ActivityPropertyPane {
		
		public StartWorkflowBinder Binder {
			// Returns null when DataContext is unset or holds another type; setting it replaces
			// the context the XAML bindings use.
			get { return this.DataContext as StartWorkflowBinder; }
			set { this.DataContext = value; }
		}

		public StartWorkflowEditor() {
			InitializeComponent();
			this.serverControl.ActivePane = this;
			this.serverControl.ActionWindow = this.ActionWindow;

			this.ActivityChanged += new ActivityChangedEventHandler(StartWorkflowEditor_ActivityChanged);
			this.ActivityChanging += new ActivityChangingEventHandler(StartWorkflowEditor_ActivityChanging);
			this.ActivityValidating += new ActivityValidateEventHandler(StartWorkflowEditor_ActivityValidating);
		}

		#region - events -
		private void StartWorkflowEditor_ActivityValidating(object sender, ActivityValidateEventArgs args) {
			//Validate the controls
			args.IsValid = false;

			// IsValid starts false, so any failed check returns with the activity invalid. The
			// combo is tested through its Text, so a typed name counts as well as a selected one,
			// and the server control is asked only after all three fields pass.
			if (!this.Validate(this.txtWorfklowId, !string.IsNullOrEmpty(this.txtWorfklowId.Text), R.ErrorMissingWorkflowId)) return;
			if (!this.Validate(this.txtEntityId, !string.IsNullOrEmpty(this.txtEntityId.Text), R.ErrorMissingEntityId)) return;
			if (!this.Validate(this.cmbResultVar, !string.IsNullOrEmpty(this.cmbResultVar.Text), R.ErrorMissingResultVariable)) return;
			if (!this.serverControl.Validate()) return;
			args.IsValid = true;
		}

		void StartWorkflowEditor_ActivityChanging(object sender, ActivityChangingEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Save(param);
		}

		void StartWorkflowEditor_ActivityChanged(object sender, ActivityChangedEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Load(param);

			this.expList.IsExpanded = true;
		}
		#endregion
	}
}
