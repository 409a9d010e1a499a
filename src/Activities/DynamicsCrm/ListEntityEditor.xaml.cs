/*
 * A WPF property pane that edits a ListEntityActivity and binds to a ListEntityBinder through
 * DataContext. ActivityChanged loads serverControl from the activity parameters and expands the
 * list section, and ActivityChanging saves serverControl back into them. Validation checks the
 * fields in a fixed order and stops at the first failure. Two browse buttons save serverControl,
 * then open a modal CrmBrowser whose result callback fills the entity name or column text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using BelveNex.Plugins;
using BelveNex.Plugins.UI;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Plugins.UI.WPF.Controls;
using BelveNex.Plugins.Crm.UI.Controls;
using BelveNex.Plugins.Crm.Actions;
using BelveNex.Plugins.Crm.Activities.DynamicsCrm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using R = BelveNex.Resources.Plugins.Crm.R;

namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm
{
	/// <summary>
	/// Interaction logic for ListEntityEditor.xaml
	/// </summary>
	[ActivityPresentation(Presents = typeof(ListEntityActivity), AutowireBinder = true)]
	public partial class ListEntityEditor : ActivityPropertyPane
	{
		public ListEntityEditor()
		{
			InitializeComponent();

			// serverControl receives the ActionWindow value as it stands when the constructor
			// runs.
			serverControl.ActivePane = this;
			serverControl.ActionWindow = this.ActionWindow;

			ActivityChanged += new ActivityChangedEventHandler(ListEntityEditor_ActivityChanged);
			ActivityChanging += new ActivityChangingEventHandler(ListEntityEditor_ActivityChanging);
			ActivityValidating += new ActivityValidateEventHandler(ListEntityEditor_ActivityValidating);
		}

		public ListEntityBinder Binder
		{
			get { return DataContext as ListEntityBinder; }
			set { DataContext = value; }
		}

		void ListEntityEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
		{
			// Starts invalid so that every early return rejects the activity, and only passing all
			// checks reaches the final true.
			args.IsValid = false;
			
			if (!Validate(txtEntityLogicalName,
				!string.IsNullOrEmpty(txtEntityLogicalName.Text),
				R.ErrorMissingEntityLogicalName))
				return;
						
			// The selected index is cast straight to QueryType, so the combo items must stay in
			// enum order. Normal requires column text only when the specified-columns option is
			// checked, and any other type requires query text.
			QueryType queryType = (QueryType)cmbQueryType.SelectedIndex;
			if (queryType == QueryType.Normal)
			{
				if (rdbSpecifiedColumns.IsChecked == true)
				{
					if (!Validate(txtSpecifiedColumns,
						!string.IsNullOrEmpty(txtSpecifiedColumns.Text),
						R.ErrorMissingSpecifiedColumns))
						return;
				}
			}
			else
			{
				if (!Validate(txtQuery,
					!string.IsNullOrEmpty(txtQuery.Text),
					R.ErrorMissingQuery))
					return;
			}
	
			if (!Validate(txtResultDataset,
				!string.IsNullOrEmpty(txtResultDataset.Text),
				R.ErrorMissingDataset))
				return;
						
			// The server settings are checked only after every text field has passed.
			if (!serverControl.Validate())
				return;
			
			args.IsValid = true;
		}

		void ListEntityEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
		{
			AmlParam param = args.Parameters;			
			
			//Save server control
			serverControl.Save(param);
		}

		private void ListEntityEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
		{
			AmlParam param = args.Parameters;
			
			//Load server control
			serverControl.Load(param);
			
			expList.IsExpanded = true;
		}

		private void txtEntityLogicalName_FileBrowserButtonClicked(object sender, FileBrowserButtonClickedEventArgs args)
		{
			try
			{
				// Saves the current server settings before the browser opens. The browser's load
				// callback later calls serverControl.Load() to read them back.
				serverControl.Save();

				// An empty entity name is passed here, while the column browser passes the chosen
				// entity.
				CrmBrowser frm = new CrmBrowser(this, String.Empty);
				
				frm.Owner = (Window)this.ActionWindow;
				frm.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
				frm.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Entity_BrowserHandler);
				frm.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);

				frm.sessionControl.Load();

				frm.ShowDialog();
			}
			catch (Exception err)
			{
				// Any failure while setting up or showing the browser is reported in a message box
				// instead of being rethrown.
				MessageBox.Show(err.Message);
			}
			finally
			{
				// Marks the click handled in every case, including after an error.
				args.Handled = true;
			}
		}

		private void Entity_BrowserHandler(String result)
		{
			txtEntityLogicalName.Text = result;
		}

		/// <summary>
		/// The cancel callback closes whichever browser raised it.
		/// </summary>
		private void crmBrowser_BrowserCancel(object sender)
		{
			(sender as CrmBrowser).Close();
		}

		private void txtSpecifiedColumns_FileBrowserButtonClicked(object sender, FileBrowserButtonClickedEventArgs args)
		{
			// Column browsing needs an entity name first, because the browser is opened for that
			// entity.
			if (!Validate(txtEntityLogicalName,
				!string.IsNullOrEmpty(txtEntityLogicalName.Text),
				R.ErrorMissingEntityLogicalName))
				return;
					
			try
			{
				serverControl.Save();

				CrmBrowser frm = new CrmBrowser(this, txtEntityLogicalName.Text);

				frm.Owner = (Window)this.ActionWindow;
				frm.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
				frm.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Attributes_BrowserHandler);
				frm.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);

				frm.sessionControl.Load();
				
				frm.ShowDialog();
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message);
			}
			finally
			{
				args.Handled = true;
			}
		}

		private void crmBrowser_BroswerLoadPasswords(object sender)
		{
			serverControl.Load();
		}		

		private void Attributes_BrowserHandler(String result)
		{
			txtSpecifiedColumns.Text = result;
		}
	}
}
