// Stand-in for the phone's XAML parser: Application.LoadComponent builds a view's element tree from the XAML
// embedded in the app (elements, simple properties, x:Name, event handlers wired to the view's methods by name,
// content and property elements, DataTemplate and {Binding Path} read from the item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The elements a view may hold, by their XAML name.</summary>
        private static readonly Dictionary<string, Type> Types = typeof(XamlLoader).Assembly.GetExportedTypes().ToDictionary(t => t.Name);

        internal static XElement Read(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path.TrimStart('/')))
                return stream == null ? null : XDocument.Load(stream).Root;
        }

        internal static void Load(object component, Uri uri)
        {
            Fill(component, Read(component.GetType().Assembly, uri.OriginalString.Split(";component/")[1]), component);
        }

        internal static object Create(XElement xaml, object owner)
        {
            var type = Types[xaml.Name.LocalName];
            if (type == typeof(DataTemplate)) return new DataTemplate(xaml.Elements().Single(), owner);
            var element = Activator.CreateInstance(type);
            Fill(element, xaml, owner);
            return element;
        }

        /// <summary>Sets the XAML's attributes and children on the element; names and handlers belong to the owner.</summary>
        private static void Fill(object element, XElement xaml, object owner)
        {
            var type = element.GetType();
            foreach (var a in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class"))
            {
                // Only {Binding Name} and {Binding Path=Name} are recognized. Any other markup
                // extension, such as StaticResource, goes to the property's type converter as
                // plain text.
                var binding = Regex.Match(a.Value, @"^\{Binding (?:Path=)?(\w+)\}$");
                if (a.Name == X + "Name")
                    ((FrameworkElement)owner).Names[((FrameworkElement)element).Name = a.Value] = element;
                else if (type.GetEvent(a.Name.LocalName) is EventInfo e)
                    e.AddEventHandler(element, Delegate.CreateDelegate(e.EventHandlerType, owner, a.Value));
                else if (binding.Success)
                    ((FrameworkElement)element).Bindings[a.Name.LocalName] = binding.Groups[1].Value;
                else
                {
                    var p = type.GetProperty(a.Name.LocalName);
                    p.SetValue(element, p.PropertyType.IsAssignableFrom(typeof(string)) ? a.Value
                        : TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(a.Value));
                }
            }
            foreach (var child in xaml.Elements())
            {
                var name = child.Name.LocalName.Split('.');
                if (name.Length == 1)
                {
                    Add(element, type.GetCustomAttribute<ContentPropertyAttribute>().Name, Create(child, owner));
                    continue;
                }
                foreach (var value in child.Elements().Select(v => Create(v, owner)))
                {
                    if (type.GetProperty(name[1]) == null)
                        Types[name[0]].GetMethod("Set" + name[1]).Invoke(null, new[] { element, value });
                    else
                        Add(element, name[1], value);
                }
            }
        }

        private static void Add(object element, string property, object value)
        {
            var p = element.GetType().GetProperty(property);
            if (p.GetValue(element) is IList list) list.Add(value);
            else p.SetValue(element, value);
            if (value is FrameworkElement child) child.Parent = element as FrameworkElement;
        }

        /// <summary>Sets each {Binding} in the tree from the DataContext.</summary>
        internal static void Bind(DependencyObject o)
        {
            // Bind runs only when a ListBox builds its containers, so each binding is set once,
            // and later changes to the item are not shown. Silverlight's bindings follow
            // PropertyChanged, and they also work outside list items.
            if (o is FrameworkElement e)
            {
                foreach (var b in e.Bindings)
                {
                    var target = e.GetType().GetProperty(b.Key);
                    var value = e.DataContext?.GetType().GetProperty(b.Value)?.GetValue(e.DataContext);
                    target.SetValue(e, target.PropertyType == typeof(string) ? value?.ToString() : value);
                }
            }
            foreach (var child in o.VisualChildren) Bind(child);
        }
    }
}
