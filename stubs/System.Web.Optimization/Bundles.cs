// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization is not served here).
// Only what the application calls: bundles registered in BundleConfig and rendered by the layout.
// No minification or concatenation: Render writes one tag per file of the bundle that exists.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> FArchivos = new List<string>();

        public Bundle(string AVirtualPath) { Path = AVirtualPath; }

        public string Path { get; private set; }

        public IEnumerable<string> Archivos { get { return FArchivos; } }

        public Bundle Include(params string[] AVirtualPaths)
        {
            // Paths are kept as written. Unlike the library, this does not expand {version} or *,
            // so such a path finds no file and Render drops it.
            FArchivos.AddRange(AVirtualPaths);
            return this;
        }

        internal virtual string Etiqueta(string AUrl) { return AUrl; }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string AVirtualPath) : base(AVirtualPath) { }

        internal override string Etiqueta(string AUrl)
        {
            return "<script src=\"" + AUrl + "\"></script>";
        }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string AVirtualPath) : base(AVirtualPath) { }

        internal override string Etiqueta(string AUrl)
        {
            return "<link href=\"" + AUrl + "\" rel=\"stylesheet\"/>";
        }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string AVirtualPath)
        {
            return Find(b => string.Equals(b.Path, AVirtualPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    internal static class Renderer
    {
        internal static IHtmlString Render(string[] APaths)
        {
            var lHtml = new StringBuilder();
            foreach (string lPath in APaths)
            {
                var lBundle = BundleTable.Bundles.GetBundleFor(lPath);
                // The library renders a path that names no bundle as a plain URL; this skips it.
                if (lBundle == null)
                    continue;
                foreach (string lArchivo in lBundle.Archivos)
                {
                    if (!File.Exists(HostingEnvironment.MapPath(lArchivo)))
                        continue;
                    lHtml.AppendLine(lBundle.Etiqueta(VirtualPathUtility.ToAbsolute(lArchivo)));
                }
            }
            return new HtmlString(lHtml.ToString());
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] APaths) { return Renderer.Render(APaths); }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] APaths) { return Renderer.Render(APaths); }
    }
}
