// Stand-in for the host's plug-in SDK: the base of the binders, which keeps each public property in an
// AML attribute of the same name, and each list property as child elements of that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BelveNex.Plugins.UI.WPF
{
    public class ActivityBinder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Load(AmlParam param, ActivityPropertyPane pane)
        {
            Read(this, param.Element);
            foreach (PropertyInfo list in Lists())
            {
                var rows = (IList)list.GetValue(this);
                rows.Clear();
                foreach (XElement element in param.Element.Elements(list.Name))
                {
                    object row = Activator.CreateInstance(list.PropertyType.GetGenericArguments()[0]);
                    Read(row, element);
                    rows.Add(row);
                }
            }
            // An empty name tells WPF that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public virtual void Save(AmlParam param, ActivityPropertyPane pane)
        {
            Write(this, param.Element);
            foreach (PropertyInfo list in Lists())
            {
                param.Element.Elements(list.Name).Remove();
                foreach (object row in (IList)list.GetValue(this))
                {
                    var element = new XElement(list.Name);
                    Write(row, element);
                    param.Element.Add(element);
                }
            }
        }

        private IEnumerable<PropertyInfo> Lists()
        {
            return GetType().GetProperties().Where(p => typeof(IList).IsAssignableFrom(p.PropertyType) && p.PropertyType.IsGenericType);
        }

        private static IEnumerable<PropertyInfo> Values(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite
                && (p.PropertyType == typeof(string) || p.PropertyType.IsEnum || p.PropertyType.IsPrimitive));
        }

        private static void Read(object target, XElement element)
        {
            foreach (PropertyInfo property in Values(target.GetType()))
            {
                XAttribute attribute = element.Attribute(property.Name);
                if (attribute == null) continue;
                Type type = property.PropertyType;
                property.SetValue(target, type.IsEnum ? Enum.Parse(type, attribute.Value)
                    : Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>A null value leaves no attribute.</summary>
        private static void Write(object source, XElement element)
        {
            foreach (PropertyInfo property in Values(source.GetType()))
                element.SetAttributeValue(property.Name, property.GetValue(source));
        }
    }
}
