/*
 * Edits an upload-attachment activity in a property pane. Validation requires non-empty
 * attachment, entity logical name and entity id boxes and a result-variable combo, then defers to
 * the embedded server control. That control saves its settings into the activity parameters while
 * the activity is changing and loads them back once it has changed, after which the expander is
 * opened. A browse button on the logical-name box opens a modal CRM browser, and the value picked
 * there is written into that box.
 */
using System;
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
	/// Interaction logic for UploadAttachmentEditor.xaml
	/// </summary>
	[ActivityPresentationAttribute(Presents = typeof(BelveNex.Plugins.Crm.Activities.DynamicsCrm.UploadAttachmentActivity), AutowireBinder = true)]
	public partial class UploadAttachmentEditor : ActivityPropertyPane {
		
		public UploadAttachmentBinder Binder {
			// Returns null when DataContext is unset or holds another type; setting it replaces
			// the context the XAML bindings read from.
			get { return this.DataContext as UploadAttachmentBinder; }
			set { this.DataContext = value; }
		}

		public UploadAttachmentEditor() {
			InitializeComponent();
			this.serverControl.ActivePane = this;
			this.serverControl.ActionWindow = this.ActionWindow;

			this.ActivityChanged += new ActivityChangedEventHandler(UploadAttachmentEditor_ActivityChanged);
			this.ActivityChanging += new ActivityChangingEventHandler(UploadAttachmentEditor_ActivityChanging);
			this.ActivityValidating += new ActivityValidateEventHandler(UploadAttachmentEditor_ActivityValidating);
		}

		#region - events -
		private void UploadAttachmentEditor_ActivityValidating(object sender, ActivityValidateEventArgs args) {
			//Validate the controls
			args.IsValid = false;

			// IsValid starts false, so each early return leaves the activity invalid. Fields are
			// checked in order (attachment, logical name, entity id, result variable) and only the
			// first empty one is reported. The server control is asked last.
			if (!this.Validate(this.txtAttachment, !string.IsNullOrEmpty(this.txtAttachment.Text), R.ErrorMissingAttachment)) return;
			if (!this.Validate(this.txtEntityLogicalName, !string.IsNullOrEmpty(this.txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;
			if (!this.Validate(this.txtEntityId, !string.IsNullOrEmpty(this.txtEntityId.Text), R.ErrorMissingEntityId)) return;
			if (!this.Validate(this.cmbResultVar, !string.IsNullOrEmpty(this.cmbResultVar.Text), R.ErrorMissingResultVariable)) return;
			if (!this.serverControl.Validate()) return;
			args.IsValid = true;
		}

		void UploadAttachmentEditor_ActivityChanging(object sender, ActivityChangingEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Save(param);
		}

		void UploadAttachmentEditor_ActivityChanged(object sender, ActivityChangedEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Load(param);

			this.expList.IsExpanded = true;
		}

		private void txtEntityLogicalName_FileBrowserButtonClicked(object sender, FileBrowserButtonClickedEventArgs args) {
			try {
				// The server control's current settings are saved before the browser is built; the
				// browser's load callback later calls that control's parameterless Load.
				this.serverControl.Save();

				CrmBrowser browser = new CrmBrowser(this, string.Empty);
				browser.Owner = (Window)this.ActionWindow;
				browser.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
				browser.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Entity_BrowserHandler);
				browser.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);
				browser.sessionControl.Load();
				// Blocks until the browser closes; a chosen value arrives through
				// Entity_BrowserHandler.
				browser.ShowDialog();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
			finally {
				// Runs even when building or showing the browser throws, so the click is always
				// marked handled.
				args.Handled = true;
			}
		}

		private void crmBrowser_BroswerLoadPasswords(object sender) {
			this.serverControl.Load();
		}

		private void Entity_BrowserHandler(string result) {
			this.txtEntityLogicalName.Text = result;
		}

		/// <summary>
		/// The browser that raised the cancel event is closed here, which ends its ShowDialog call.
		/// </summary>
		private void crmBrowser_BrowserCancel(object sender) {
			(sender as CrmBrowser).Close();
		}
		#endregion
	}
}
