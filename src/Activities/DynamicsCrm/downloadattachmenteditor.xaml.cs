/*
 * Edits a download-attachment activity in a property pane. Validation requires non-empty entity id
 * and destination boxes before it defers to the embedded server control. That control saves its
 * settings into the activity parameters while the activity is changing and loads them back once it
 * has changed, after which the expander is opened.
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
	/// Interaction logic for DownloadAttachmentEditor.xaml
	/// </summary>
	[ActivityPresentationAttribute(Presents = typeof(BelveNex.Plugins.Crm.Activities.DynamicsCrm.DownloadAttachmentActivity), AutowireBinder = true)]
	public partial class DownloadAttachmentEditor : ActivityPropertyPane {
		
		public DownloadAttachmentBinder Binder {
			// Returns null when DataContext is unset or holds another type; setting it replaces
			// the context the XAML bindings use.
			get { return this.DataContext as DownloadAttachmentBinder; }
			set { this.DataContext = value; }
		}

		public DownloadAttachmentEditor() {
			InitializeComponent();
			this.serverControl.ActivePane = this;
			this.serverControl.ActionWindow = this.ActionWindow;

			this.ActivityChanged += new ActivityChangedEventHandler(DownloadAttachmentEditor_ActivityChanged);
			this.ActivityChanging += new ActivityChangingEventHandler(DownloadAttachmentEditor_ActivityChanging);
			this.ActivityValidating += new ActivityValidateEventHandler(DownloadAttachmentEditor_ActivityValidating);
		}

		#region - events -
		private void DownloadAttachmentEditor_ActivityValidating(object sender, ActivityValidateEventArgs args) {
			//Validate the controls
			args.IsValid = false;

			// IsValid starts false, so any failed check returns with the activity invalid. The
			// entity id is checked before the destination, and the server control is asked only
			// once both boxes pass.
			if (!this.Validate(this.txtEntityId, !string.IsNullOrEmpty(this.txtEntityId.Text), R.ErrorMissingEntityId)) return;
			if (!this.Validate(this.txtDestination, !string.IsNullOrEmpty(this.txtDestination.Text), R.ErrorMissingDestination)) return;
			if (!this.serverControl.Validate()) return;
			args.IsValid = true;
		}

		void DownloadAttachmentEditor_ActivityChanging(object sender, ActivityChangingEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Save(param);
		}

		void DownloadAttachmentEditor_ActivityChanged(object sender, ActivityChangedEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Load(param);

			this.expList.IsExpanded = true;
		}
		#endregion
	}
}
