// Stand-in for the host's plug-in SDK (BelveNex.Plugins.UI.WPF): the base of every property pane, with
// the two calls that the host makes on it, LoadActivity and SaveActivity.
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveNex.Plugins.UI.WPF
{
    public class ActivityPropertyPane : UserControl
    {
        public event ActivityChangedEventHandler ActivityChanged;

        public event ActivityChangingEventHandler ActivityChanging;

        public event ActivityValidateEventHandler ActivityValidating;

        /// <summary>The window that hosts this pane.</summary>
        public ActionEditor ActionWindow { get; set; }

        /// <summary>The markup of the activity that this pane shows.</summary>
        public string Info { get; set; }

        /// <summary>
        /// Marks the control and shows the message at it when the condition fails; returns the condition.
        /// </summary>
        public bool Validate(Control control, bool condition, string message)
        {
            if (condition)
            {
                control.ClearValue(Control.BorderBrushProperty);
                control.ToolTip = null;
                return true;
            }
            control.BorderBrush = Brushes.Red;
            control.ToolTip = new ToolTip { Content = message, PlacementTarget = control, IsOpen = true, StaysOpen = false };
            control.Focus();
            return false;
        }

        public string Encrypt(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        public string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>The host's expression builder, as a plain box that edits the control's text.</summary>
        public void LaunchExpressionBuilder(object sender)
        {
            var target = sender as System.Windows.Controls.TextBox;
            if (target == null) return;
            var text = new System.Windows.Controls.TextBox { Text = target.Text, AcceptsReturn = true, MinHeight = 80 };
            var ok = new Button { Content = "OK", IsDefault = true };
            var builder = new Window { Title = "Expression", Width = 400, SizeToContent = SizeToContent.Height, Owner = ActionWindow, Content = new StackPanel { Children = { text, ok } } };
            ok.Click += (s, e) => builder.DialogResult = true;
            if (builder.ShowDialog() == true) target.Text = text.Text;
        }

        /// <summary>The host's help, which this stand-in does not have: it names the topic.</summary>
        public void DisplayBrowserHelp(int topicId)
        {
            MessageBox.Show("Help topic " + topicId);
        }

        /// <summary>
        /// What the host does to show an activity: autowires the binder from the pane's Binder property,
        /// loads it from the markup and raises ActivityChanged.
        /// </summary>
        public void LoadActivity(string markup)
        {
            Info = markup;
            AmlParam parameters = AmPluginComponent.CreateParam(markup);
            if (GetType().GetCustomAttribute<ActivityPresentationAttribute>()?.AutowireBinder == true)
            {
                PropertyInfo property = GetType().GetProperty("Binder");
                var binder = (ActivityBinder)Activator.CreateInstance(property.PropertyType);
                binder.Load(parameters, this);
                property.SetValue(this, binder);
            }
            ActivityChanged?.Invoke(this, new ActivityChangedEventArgs(parameters));
        }

        /// <summary>
        /// What the host does to keep an activity: raises ActivityValidating and, when valid,
        /// ActivityChanging, then saves the binder. Returns the new markup, or null when invalid.
        /// </summary>
        public string SaveActivity()
        {
            var validate = new ActivityValidateEventArgs();
            ActivityValidating?.Invoke(this, validate);
            if (!validate.IsValid) return null;
            AmlParam parameters = AmPluginComponent.CreateParam(Info);
            ActivityChanging?.Invoke(this, new ActivityChangingEventArgs(parameters));
            (DataContext as ActivityBinder)?.Save(parameters, this);
            Info = parameters.Markup;
            return Info;
        }
    }

    /// <summary>The host's window around a property pane.</summary>
    public class ActionEditor : Window
    {
    }
}
