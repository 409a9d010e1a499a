using BelveNex.Plugins.Crm.Actions;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Plugins.Crm.Data;
using BelveNex.Plugins.UI.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AttributeModel = BelveNex.Plugins.Crm.Data.Attribute;

namespace BelveNex.Plugins.Crm.UI.Controls
{
    /// <summary>
    /// Interaction logic for AttributeDataGrid.xaml
    /// </summary>
    public partial class AttributeDataGrid : System.Windows.Controls.UserControl
    {
        public ActivityPropertyPane ParentPropertyPane { get; set; }

        /// <summary>
        /// Returns all field in the data grid
        /// </summary>
        public ObservableCollection<AttributeModel> AttributeData = new ObservableCollection<AttributeModel>();

        public AttributeDataGrid()
        {
            InitializeComponent();

            //set datasource
            dataGrid.ItemsSource = AttributeData;

            // The Type column's choices come from Core.Utilities.GetAttributeTypes, so a row's
            // Type only displays when it matches one of those values.
            typeColumn.ItemsSource = Core.Utilities.GetAttributeTypes();
        }

        private void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (dataGrid.SelectedCells.Count > 0)
            {
                DataGridCellInfo cell = dataGrid.SelectedCells[0];
                // Only the row of the first selected cell is removed, even when several cells or
                // rows are selected. For the new-row placeholder, cell.Item is not an
                // AttributeModel, so Remove gets null and nothing is taken out. The rows are those
                // of the grid's source, which the panes set to their binder's attributes.
                ((IList<AttributeModel>)dataGrid.ItemsSource).Remove(cell.Item as AttributeModel);
            }
        }

        private void TextBox_ButtonClick(object sender, RoutedEventArgs e)
        {
            // ParentPropertyPane must be set before any text box button is clicked; it is never
            // assigned in this control.
            ParentPropertyPane.LaunchExpressionBuilder(sender);
        }

        public void Reset()
        {
            if (AttributeData.Count > 0)
            {
                // The count is read once before the loop because every RemoveAt(0) shrinks the
                // collection. Removing one item at a time raises a Remove notification per row,
                // not a single Reset.
                int attributeCount = AttributeData.Count;

                for (int current = 0; current < attributeCount; current++)
                {
                    AttributeData.RemoveAt(0);
                }
            }
        }
    }
}
