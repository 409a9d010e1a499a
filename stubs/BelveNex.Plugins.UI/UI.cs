// Stand-in for the host's plug-in SDK (BelveNex.Plugins.UI): presentation attributes, presentations,
// activity events and icon helpers, only the members that the plug-in calls.
using System;
using System.Drawing;

namespace BelveNex.Plugins.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityPresentationAttribute : Attribute
    {
        public Type Presents { get; set; }
        public bool AutowireBinder { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionPresentationAttribute : Attribute
    {
        public Type Presents { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginPresentationAttribute : Attribute
    {
        public Type Ui { get; set; }
    }

    /// <summary>Marks a presentation as made with WPF.</summary>
    public class WpfUi
    {
    }

    public class AmPresentation
    {
    }

    public abstract class ActionPresentation : AmPresentation
    {
        public abstract Icon ActionIcon16 { get; }
        public abstract Icon ActionIcon32 { get; }
        public abstract Icon ActionIcon48 { get; }
        public abstract Icon ActionIcon64 { get; }
        public abstract Icon ActionIconCombo { get; }
        public abstract string VectorDrawingBrush { get; }
    }

    public static class IconHelper
    {
        public static Icon GetSize16(Icon icon) { return new Icon(icon, 16, 16); }
        public static Icon GetSize32(Icon icon) { return new Icon(icon, 32, 32); }
        public static Icon GetSize48(Icon icon) { return new Icon(icon, 48, 48); }
        public static Icon GetSize64(Icon icon) { return new Icon(icon, 64, 64); }
    }

    public class ActivityChangedEventArgs : EventArgs
    {
        public ActivityChangedEventArgs(AmlParam parameters) { Parameters = parameters; }
        public AmlParam Parameters { get; }
    }

    public class ActivityChangingEventArgs : EventArgs
    {
        public ActivityChangingEventArgs(AmlParam parameters) { Parameters = parameters; }
        public AmlParam Parameters { get; }
    }

    public class ActivityValidateEventArgs : EventArgs
    {
        public bool IsValid { get; set; } = true;
    }

    public delegate void ActivityChangedEventHandler(object sender, ActivityChangedEventArgs args);

    public delegate void ActivityChangingEventHandler(object sender, ActivityChangingEventArgs args);

    public delegate void ActivityValidateEventHandler(object sender, ActivityValidateEventArgs args);
}
