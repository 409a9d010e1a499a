using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelveNex.Plugins.Crm.UI.Controls
{
    /// <summary>
    /// A list view that sorts its items by a column when the column's header is clicked, and the other
    /// way at the next click.
    /// </summary>
    public class SortableListView : ListView
    {
        public SortableListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClick));
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            var path = ((e.OriginalSource as GridViewColumnHeader)?.Column?.DisplayMemberBinding as Binding)?.Path.Path;
            if (path == null) return;
            var direction = Items.SortDescriptions.Count > 0 && Items.SortDescriptions[0].PropertyName == path
                && Items.SortDescriptions[0].Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(path, direction));
        }
    }

    /// <summary>
    /// The browser's filter box.
    /// </summary>
    public class InfoTextBox : TextBox
    {
    }
}
