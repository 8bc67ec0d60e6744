// Stand-in for the phone SDK's markup compiler: for each XAML file it emits the partial class that x:Class names,
// with one field per x:Name and InitializeComponent(), which loads the XAML and sets the fields from FindName.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlCompiler
{
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation" };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"))
                .Combine(context.AnalyzerConfigOptionsProvider).Combine(context.CompilationProvider);
            context.RegisterSourceOutput(files, (output, input) =>
            {
                var file = input.Left.Left;
                input.Left.Right.GlobalOptions.TryGetValue("build_property.projectdir", out var projectDir);
                var root = XDocument.Parse(file.GetText().ToString()).Root;
                var className = (string)root.Attribute(XName.Get("Class", X));
                if (className == null)
                    return;

                var path = file.Path.Substring((projectDir ?? "").Length).Replace('\\', '/').TrimStart('/');
                var dot = className.LastIndexOf('.');
                var code = new StringBuilder();
                code.Append("namespace ").Append(className.Substring(0, dot)).Append("\n{\n    public partial class ")
                    .Append(className.Substring(dot + 1)).Append("\n    {\n");
                var named = root.Descendants().Where(e => e.Attribute(XName.Get("Name", X)) != null).ToList();
                foreach (var element in named)
                    code.Append("        internal ").Append(TypeOf(element, input.Right)).Append(' ')
                        .Append((string)element.Attribute(XName.Get("Name", X))).Append(";\n");
                code.Append("        private bool _contentLoaded;\n\n        public void InitializeComponent()\n        {\n")
                    .Append("            if (_contentLoaded)\n                return;\n            _contentLoaded = true;\n")
                    .Append("            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/")
                    .Append(input.Right.AssemblyName).Append(";component/").Append(path)
                    .Append("\", global::System.UriKind.Relative));\n");
                foreach (var element in named)
                {
                    var name = (string)element.Attribute(XName.Get("Name", X));
                    code.Append("            this.").Append(name).Append(" = (").Append(TypeOf(element, input.Right))
                        .Append(")this.FindName(\"").Append(name).Append("\");\n");
                }
                code.Append("        }\n    }\n}\n");
                output.AddSource(path.Replace('/', '_') + ".g.cs", code.ToString());
            });
        }

        private static string TypeOf(XElement element, Compilation compilation)
        {
            var ns = element.Name.NamespaceName;
            var candidates = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring(14).Split(';')[0] }
                : PresentationNamespaces;
            var type = candidates.Select(n => compilation.GetTypeByMetadataName(n + "." + element.Name.LocalName))
                .FirstOrDefault(t => t != null);
            return type == null ? "object" : type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
        }
    }
}
