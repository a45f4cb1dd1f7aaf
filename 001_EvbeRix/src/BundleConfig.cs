/*
 * Defines the script and style bundles for the mobile jQuery Mobile pages. Views render each
 * bundle by its virtual path, such as "~/scripts/mobile". RegisterBundles runs once from
 * Application_Start. With optimizations on, each bundle's files are served combined and minified
 * as one response.
 */
using System.Web.Optimization;

namespace EvbeRix
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
            // jQuery is listed first and its plugins (datebox, spinbox, autocomplete) after the
            // libraries they extend, because scripts that extend a library must load after it;
            // keep this order when adding files.
            bundles.Add(new ScriptBundle("~/scripts/mobile")
                .Include(
                        "~/Scripts/jquery-1.9.1.js",
                        "~/Scripts/Sharedjs/DisableJQMNavigation.js",
                        "~/Scripts/jquery.mobile-1.4.1.js",
                        "~/Scripts/jqm-datebox.core.js",
                        "~/Scripts/jqm-datebox.mode.datebox.js",
                        "~/Scripts/jqm-spinbox.js",
                        "~/Scripts/jquery.mobile.datebox.i18n.es-ES.utf8.js",
                        "~/Scripts/jquery.unobtrusive-ajax.js",
                        "~/Scripts/Sharedjs/Common.js",
                        "~/Scripts/Sharedjs/Site.mobile.js",
                        "~/Scripts/Sharedjs/DisableJQMPageCache.js",
                        "~/Scripts/jquery.nicescroll.js",
                        "~/Scripts/jqm.autoComplete-1.5.2.js"
                ));
            bundles.Add(new StyleBundle("~/content/mobile")
                .Include(
                        "~/Content/jqmobileCustom.css",
                        "~/Content/jquery.mobile.structure-1.4.1.css",
                        "~/Content/jqm-datebox.css"
                ));
            bundles.Add(new StyleBundle("~/content/sharedcss/mobile")
                .Include(
                        "~/Content/Sharedcss/Common.css",
                        "~/Content/Sharedcss/Site.mobile.css"
                ));
        }
    }
}
