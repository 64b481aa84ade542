// Stand-in of the CMS host's file, URL, request and page script API.
using System;
using System.Globalization;
using System.Web.UI;

namespace CMS.Base
{
    public static class SystemContext
    {
        /// <summary>
        /// Physical folder of the web application; the program's folder unless the host sets it.
        /// </summary>
        public static string WebApplicationPhysicalPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}

namespace CMS.IO
{
    public static class Path
    {
        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }
    }

    public static class File
    {
        // Paths may be written with backslashes; they are mapped to this system's separator.
        public static string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }
}

namespace CMS.Helpers
{
    public static class RequestHelper
    {
        /// <summary>
        /// Whether the current request is a postback, set by the host.
        /// </summary>
        public static bool CurrentRequestIsPostBack { get; set; }

        public static bool IsPostBack()
        {
            return CurrentRequestIsPostBack;
        }
    }

    public static class UrlResolver
    {
        /// <summary>
        /// Resolves "~/" to the application root "/".
        /// </summary>
        public static string ResolveUrl(string url)
        {
            return url.StartsWith("~/", StringComparison.Ordinal) ? url.Substring(1) : url;
        }
    }

    public static class StringExtensions
    {
        public static bool StartsWithCSafe(this string value, string prefix, bool ignoreCase)
        {
            return value.StartsWith(prefix, ignoreCase, CultureInfo.InvariantCulture);
        }

        public static bool EqualsCSafe(this string value, string other)
        {
            return String.Equals(value, other, StringComparison.InvariantCulture);
        }
    }
}

namespace CMS.Base.Web.UI
{
    /// <summary>
    /// Puts scripts into the page as literal controls, one per key, so rendering the page gives
    /// what a browser would get.
    /// </summary>
    public static class ScriptHelper
    {
        public static void RegisterModule(Page page, string url)
        {
            Register(page, url, Include(url));
        }

        public static void RegisterClientScriptBlock(Page page, Type type, string key, string script, bool addScriptTags)
        {
            Register(page, key, addScriptTags ? "<script type=\"text/javascript\">" + script + "\n</script>\n" : script);
        }

        public static void RegisterStartupScript(Page page, Type type, string key, string script, bool addScriptTags)
        {
            RegisterClientScriptBlock(page, type, key, script, addScriptTags);
        }

        public static void RegisterClientScriptInclude(Page page, Type type, string key, string url, bool option)
        {
            Register(page, key, Include(url));
        }

        private static string Include(string url)
        {
            return "<script type=\"text/javascript\" src=\"" + url + "\"></script>\n";
        }

        private static void Register(Page page, string key, string html)
        {
            if (!page.Items.Contains(key))
            {
                page.Items[key] = html;
                page.Controls.Add(new LiteralControl(html));
            }
        }
    }
}
