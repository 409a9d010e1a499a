/*
 * Edits a get-audit-data activity in a property pane. Validation requires non-empty entity logical
 * name, entity id and result dataset boxes, then defers to the embedded server control. That
 * control saves its settings into the activity parameters while the activity is changing and loads
 * them back once it has changed, after which the expander is opened. A browse button on the
 * logical-name box opens a modal CRM browser, and the value picked there is written into that box.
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
	/// Interaction logic for GetAuditDataEditor.xaml
	/// </summary>
	[ActivityPresentationAttribute(Presents = typeof(BelveNex.Plugins.Crm.Activities.DynamicsCrm.GetAuditDataActivity), AutowireBinder = true)]
	public partial class GetAuditDataEditor : ActivityPropertyPane {
		
		public GetAuditDataBinder Binder {
			// Returns null when DataContext is unset or holds another type; setting it replaces
			// the context the XAML bindings read from.
			get { return this.DataContext as GetAuditDataBinder; }
			set { this.DataContext = value; }
		}

		public GetAuditDataEditor() {
			InitializeComponent();
			this.serverControl.ActivePane = this;
			this.serverControl.ActionWindow = this.ActionWindow;

			this.ActivityChanged += new ActivityChangedEventHandler(GetAuditDataEditor_ActivityChanged);
			this.ActivityChanging += new ActivityChangingEventHandler(GetAuditDataEditor_ActivityChanging);
			this.ActivityValidating += new ActivityValidateEventHandler(GetAuditDataEditor_ActivityValidating);
		}

		#region - events -
		private void GetAuditDataEditor_ActivityValidating(object sender, ActivityValidateEventArgs args) {
			//Validate the controls
			args.IsValid = false;

			// IsValid starts false, so each early return leaves the activity invalid. The order is
			// logical name, entity id, dataset, then server control, and only the first failure is
			// reported.
			if (!this.Validate(this.txtEntityLogicalName, !string.IsNullOrEmpty(this.txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;
			if (!this.Validate(this.txtEntityId, !string.IsNullOrEmpty(this.txtEntityId.Text), R.ErrorMissingEntityId)) return;
			if (!this.Validate(this.txtResultDataset, !string.IsNullOrEmpty(this.txtResultDataset.Text), R.ErrorMissingDataset)) return;
			if (!this.serverControl.Validate()) return;
			args.IsValid = true;
		}

		void GetAuditDataEditor_ActivityChanging(object sender, ActivityChangingEventArgs args) {
			AmlParam param = args.Parameters;

			this.serverControl.Save(param);
		}

		void GetAuditDataEditor_ActivityChanged(object sender, ActivityChangedEventArgs args) {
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
				// Runs even when opening the browser throws, so the click never stays unhandled.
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
