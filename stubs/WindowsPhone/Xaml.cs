// Stand-in for the phone's XAML reader (Application.LoadComponent): builds the app's embedded XAML onto an object.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation" };

        /// <summary>
        /// A child element goes to the first of these properties that the target's type has, where
        /// Silverlight uses the property named by each type's ContentProperty attribute.
        /// </summary>
        private static readonly string[] ContentProperties =
            { "Children", "Content", "Items", "KeyFrames", "Buttons", "ApplicationLifetimeObjects" };

        /// <summary>Creates the class that the x:Class of the XAML at the path names.</summary>
        internal static object Create(Assembly app, Uri path)
        {
            var className = (string)Read(app, path.OriginalString).Attribute(XName.Get("Class", X));
            return Activator.CreateInstance(app.GetType(className, true));
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            if (component is FrameworkElement root)
                root.NameScope = new Dictionary<string, object>();
            Build(component, Read(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11)), component);
        }

        internal static object ConvertTo(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, (string)value);
            if (type == typeof(Uri))
                return new Uri((string)value, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static XElement Read(Assembly app, string path)
        {
            using (var stream = app.GetManifestResourceStream(path.TrimStart('/')))
                return XElement.Load(stream ?? throw new InvalidOperationException("The app has no page " + path));
        }

        private static void Build(object target, XElement element, object root)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != XName.Get("Class", X)))
            {
                var name = attribute.Name.LocalName;
                var dot = name.IndexOf('.');
                if (attribute.Name == XName.Get("Name", X))
                {
                    if (target is FrameworkElement named)
                        named.Name = attribute.Value;
                    if (root is FrameworkElement scope)
                        scope.NameScope[attribute.Value] = target;
                }
                else if (dot > 0)
                {
                    var property = Attached(attribute.Name.Namespace, name.Substring(0, dot), name.Substring(dot + 1), root);
                    ((DependencyObject)target).SetValue(property, ConvertTo(attribute.Value, property.PropertyType));
                }
                else if (target.GetType().GetEvent(name) is EventInfo handled)
                {
                    var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, root, handler));
                }
                else
                {
                    var property = target.GetType().GetProperty(name);
                    // A value in braces is not read as a markup extension such as {StaticResource}
                    // or {Binding}, as Silverlight's parser reads it; the text goes to the
                    // converter unchanged.
                    property.SetValue(target, ConvertTo(attribute.Value, property.PropertyType));
                }
            }

            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                var dot = name.IndexOf('.');
                if (dot < 0)
                {
                    Fill(target, ContentProperties.Select(p => target.GetType().GetProperty(p)).First(p => p != null), new[] { Create(child, root) });
                    continue;
                }
                var owner = Resolve(child.Name.Namespace, name.Substring(0, dot), root);
                var propertyName = name.Substring(dot + 1);
                var values = child.Elements().Select(e => Create(e, root)).ToList();
                if (owner.IsInstanceOfType(target))
                    Fill(target, target.GetType().GetProperty(propertyName), values);
                else if (owner.GetMethod("Get" + propertyName)?.Invoke(null, new[] { target }) is IList attachedList)
                    values.ForEach(v => attachedList.Add(v));
                else
                    ((DependencyObject)target).SetValue(Attached(child.Name.Namespace, owner.Name, propertyName, root), values.Single());
            }
        }

        private static void Fill(object target, PropertyInfo property, IEnumerable<object> values)
        {
            if (property.GetValue(target) is IList list)
                foreach (var value in values)
                    list.Add(value);
            else
                property.SetValue(target, values.Single());
        }

        private static object Create(XElement element, object root)
        {
            var type = Resolve(element.Name.Namespace, element.Name.LocalName, root);
            if (type == typeof(string))
                return element.Value;
            var created = Activator.CreateInstance(type);
            if (created is Storyboard storyboard)
                storyboard.Scope = root as FrameworkElement;
            Build(created, element, root);
            return created;
        }

        private static DependencyProperty Attached(XNamespace ns, string owner, string property, object root) =>
            (DependencyProperty)Resolve(ns, owner, root).GetField(property + "Property").GetValue(null);

        /// <summary>clr-namespace:N;assembly=A names namespace N, the app's own assembly first; the presentation namespace the Silverlight ones.</summary>
        private static Type Resolve(XNamespace ns, string name, object root)
        {
            // The assembly= part after the semicolon is ignored, so a clr-namespace is looked up
            // only in these three assemblies and never in the one the XAML names.
            var clr = ns.NamespaceName.StartsWith("clr-namespace:") ? new[] { ns.NamespaceName.Substring(14).Split(';')[0] } : PresentationNamespaces;
            var found = new[] { root.GetType().Assembly, typeof(Xaml).Assembly, typeof(object).Assembly }
                .SelectMany(a => clr.Select(n => a.GetType(n + "." + name))).FirstOrDefault(t => t != null);
            return found ?? throw new InvalidOperationException("Unknown XAML element " + ns.NamespaceName + " " + name);
        }
    }
}
