// Stand-in for the host's plug-in SDK (BelveNex.Plugins.UI.WPF.Controls): the host's input controls,
// only the members that the plug-in calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelveNex.Plugins.UI.WPF.Controls
{
    public class FileBrowserButtonClickedEventArgs : RoutedEventArgs
    {
    }

    public delegate void FileBrowserButtonClickedEventHandler(object sender, FileBrowserButtonClickedEventArgs args);

    /// <summary>
    /// A text box with a button at its right: the button raises FileBrowserButtonClicked and, when no
    /// handler has handled that, ButtonClick. The button shows while IsExpressionBuilderEnabled is set.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty IsExpressionBuilderEnabledProperty =
            DependencyProperty.Register("IsExpressionBuilderEnabled", typeof(bool), typeof(TextBox), new FrameworkPropertyMetadata(true));

        private static readonly ControlTemplate ButtonTemplate;

        static TextBox()
        {
            // Bound fields reach their binder as they are typed.
            TextProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, UpdateSourceTrigger.PropertyChanged));

            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, "...");
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetBinding(VisibilityProperty, new Binding("IsExpressionBuilderEnabled")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            button.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(button);
            panel.AppendChild(new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost"));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.AppendChild(panel);
            ButtonTemplate = new ControlTemplate(typeof(TextBox)) { VisualTree = border };
        }

        public TextBox()
        {
            Template = ButtonTemplate;
        }

        public bool IsExpressionBuilderEnabled
        {
            get { return (bool)GetValue(IsExpressionBuilderEnabledProperty); }
            set { SetValue(IsExpressionBuilderEnabledProperty, value); }
        }

        public event FileBrowserButtonClickedEventHandler FileBrowserButtonClicked;

        public event RoutedEventHandler ButtonClick;

        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)((FrameworkElement)sender).TemplatedParent;
            var args = new FileBrowserButtonClickedEventArgs();
            textBox.FileBrowserButtonClicked?.Invoke(textBox, args);
            if (!args.Handled) textBox.ButtonClick?.Invoke(textBox, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// An editable combo box whose SelectionChanged carries the old and the new item.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        public ComboBox()
        {
            IsEditable = true;
        }

        public bool IsExpressionBuilderEnabled { get; set; } = true;

        public new event RoutedPropertyChangedEventHandler<object> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            object newItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            SelectionChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldItem, newItem));
        }
    }

    /// <summary>A password box; the panes copy its Password by hand.</summary>
    public class CredentialPasswordBox : UserControl
    {
        private readonly PasswordBox box = new PasswordBox();

        public CredentialPasswordBox()
        {
            Content = box;
        }

        public string Password
        {
            get { return box.Password; }
            set { box.Password = value; }
        }
    }
}
