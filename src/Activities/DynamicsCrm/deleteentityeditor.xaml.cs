/*
 * Edits a delete-entity activity in a property pane. Validation requires non-empty entity logical
 * name and entity id boxes and then defers to the embedded server control. That control saves its
 * settings into the activity parameters while the activity is changing and loads them back once it
 * has changed, after which the expander is opened. A browse button on the logical-name box opens a
 * modal CRM browser, and the value picked there is written into that box.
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
	/// Interaction logic for DeleteEntityEditor.xaml
	/// </summary>
	[ActivityPresentationAttribute(Presents = typeof(BelveNex.Plugins.Crm.Activities.DynamicsCrm.DeleteEntityActivity), AutowireBinder = true)]
	public partial class DeleteEntityEditor : ActivityPropertyPane {
		
		public DeleteEntityBinder Binder {
			// Returns null when DataContext is unset or holds another type; setting it replaces
			// the context that the XAML bindings read from.
			get { return this.DataContext as DeleteEntityBinder; }
			set { this.DataContext = value; }
		}

		public DeleteEntityEditor() {
			InitializeComponent();
			this.serverControl.ActivePane = this;
			this.serverControl.ActionWindow = this.ActionWindow;

			this.ActivityChanged += new ActivityChangedEventHandler(DeleteEntityEditor_ActivityChanged);
			this.ActivityChanging += new ActivityChangingEventHandler(DeleteEntityEditor_ActivityChanging);
			this.ActivityValidating += new ActivityValidateEventHandler(DeleteEntityEditor_ActivityValidating);
		}

		#region - events -
		private void DeleteEntityEditor_ActivityValidating(object sender, ActivityValidateEventArgs args) {
			//Validate the controls
			args.IsValid = false;

			// IsValid was set to false first, so each early return leaves the activity invalid.
			// Checks stop at the first empty field, so only that field is reported and the server
			// control is checked only after both boxes pass.
			if (!this.Validate(this.txtEntityLogicalName, !string.IsNullOrEmpty(this.txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;
			if (!this.Validate(this.txtEntityId, !string.IsNullOrEmpty(this.txtEntityId.Text), R.ErrorMissingEntityId)) return;
			if (!this.serverControl.Validate()) return;
			args.IsValid = true;
		}

		void DeleteEntityEditor_ActivityChanging(object sender, ActivityChangingEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Save(param);
		}

		void DeleteEntityEditor_ActivityChanged(object sender, ActivityChangedEventArgs args) {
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
				// Blocks until the browser closes; a chosen value reaches the pane through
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

		private void crmBrowser_BrowserCancel(object sender) {
			(sender as CrmBrowser).Close();
		}
		#endregion
	}
}
