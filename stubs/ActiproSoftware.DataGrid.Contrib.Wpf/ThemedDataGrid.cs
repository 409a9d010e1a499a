// Stand-in for the third-party ThemedDataGrid, which no package registry serves: a plain WPF DataGrid.
namespace ActiproSoftware.Windows.Controls.DataGrid
{
    public class ThemedDataGrid : System.Windows.Controls.DataGrid
    {
    }
}
