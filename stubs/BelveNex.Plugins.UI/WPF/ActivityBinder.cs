// Stand-in for the host's plug-in SDK: the base of the binders, which keeps each public property in an
// AML attribute of the same name, and each list property as child elements of that name.
using System;
using System.Collections;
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
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (IsValue(property.PropertyType) && property.CanWrite)
                {
                    XAttribute attribute = param.Element.Attribute(property.Name);
                    if (attribute != null) property.SetValue(this, Parse(attribute.Value, property.PropertyType));
                }
                else if (property.GetValue(this) is IList rows && RowType(property) is Type rowType)
                {
                    rows.Clear();
                    foreach (XElement element in param.Element.Elements(property.Name))
                    {
                        object row = Activator.CreateInstance(rowType);
                        foreach (PropertyInfo column in rowType.GetProperties().Where(p => p.CanWrite && IsValue(p.PropertyType)))
                        {
                            XAttribute attribute = element.Attribute(column.Name);
                            if (attribute != null) column.SetValue(row, Parse(attribute.Value, column.PropertyType));
                        }
                        rows.Add(row);
                    }
                }
            }
            // An empty name tells WPF that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public virtual void Save(AmlParam param, ActivityPropertyPane pane)
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (IsValue(property.PropertyType) && property.CanWrite)
                {
                    param.Element.SetAttributeValue(property.Name, property.GetValue(this));
                }
                else if (property.GetValue(this) is IList rows && RowType(property) is Type rowType)
                {
                    param.Element.Elements(property.Name).Remove();
                    foreach (object row in rows)
                    {
                        param.Element.Add(new XElement(property.Name, rowType.GetProperties()
                            .Where(p => IsValue(p.PropertyType) && p.GetValue(row) != null)
                            .Select(p => new XAttribute(p.Name, p.GetValue(row)))));
                    }
                }
            }
        }

        private static bool IsValue(Type type)
        {
            return type == typeof(string) || type.IsEnum || type.IsPrimitive;
        }

        private static Type RowType(PropertyInfo property)
        {
            return property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : null;
        }

        private static object Parse(string text, Type type)
        {
            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
