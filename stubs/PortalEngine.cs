// Stand-in of the CMS host's stylesheet API: stylesheets kept in memory by code name, and the
// registered CSS preprocessors, which the host reaches by name.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace CMS.PortalEngine
{
    public class CssStylesheetInfo
    {
        public string StylesheetName { get; set; }
        public string StylesheetDynamicLanguage { get; set; }
        public string StylesheetText { get; set; }
        public string StylesheetDynamicCode { get; set; }
    }

    public class CssEventArgs : EventArgs
    {
        public string Code { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class CssPreprocessor
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string DisplayName { get; set; }
        public Func<CssEventArgs, string> Callback { get; set; }
        public Action RegisterClientScripts { get; set; }
        public Func<string, string> GetErrorDescription { get; set; }
    }

    public static class CssStylesheetInfoProvider
    {
        private static readonly Dictionary<string, CssStylesheetInfo> stylesheets = new Dictionary<string, CssStylesheetInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, CssPreprocessor> preprocessors = new Dictionary<string, CssPreprocessor>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterCssPreprocessor(string name, string extension, string displayName, Func<CssEventArgs, string> callback, Action registerClientScripts, Func<string, string> getErrorDescription)
        {
            preprocessors[name] = new CssPreprocessor { Name = name, Extension = extension, DisplayName = displayName, Callback = callback, RegisterClientScripts = registerClientScripts, GetErrorDescription = getErrorDescription };
        }

        /// <summary>
        /// Returns the preprocessor registered under the name, or null.
        /// </summary>
        public static CssPreprocessor GetCssPreprocessor(string name)
        {
            CssPreprocessor preprocessor;
            preprocessors.TryGetValue(name, out preprocessor);
            return preprocessor;
        }

        public static void SetCssStylesheetInfo(CssStylesheetInfo stylesheet)
        {
            stylesheets[stylesheet.StylesheetName] = stylesheet;
        }

        /// <summary>
        /// Returns the stylesheet with the code name, or null.
        /// </summary>
        public static CssStylesheetInfo GetCssStylesheetInfo(string codeName)
        {
            CssStylesheetInfo stylesheet;
            stylesheets.TryGetValue(codeName, out stylesheet);
            return stylesheet;
        }
    }

    public static class PageContext
    {
        /// <summary>
        /// The page of the current request, set by the host.
        /// </summary>
        public static Page CurrentPage { get; set; }
    }
}
