// Stand-in for the host's plug-in SDK (BelveNex.Plugins): only the members that the plug-in calls.
using System;
using System.Xml.Linq;

namespace BelveNex.Plugins
{
    /// <summary>
    /// One AML element: its attributes hold an activity's parameters, its child elements their rows.
    /// </summary>
    public class AmlParam
    {
        public AmlParam(XElement element)
        {
            Element = element;
        }

        public XElement Element { get; }

        public string Markup
        {
            get { return Element.ToString(SaveOptions.DisableFormatting); }
        }
    }

    public abstract class AmPluginComponent
    {
        public static AmlParam CreateParam(string markup)
        {
            return new AmlParam(XElement.Parse(markup));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }
}
