using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using CMS.Base;
using CMS.IO;
using CMS.PortalEngine;
using CMS.Base.Web.UI;
using CMS.Helpers;

using Jurassic;
using Jurassic.Library;


namespace CMS.LessCss
{
    public class JurassicLess
    {
        /// <summary>
        /// Exposes GetStylesheet to script code as a global object, so the LESS compiler can load
        /// imported stylesheets by code name.
        /// </summary>
        private class StylesheetLoader : ObjectInstance
        {
            public StylesheetLoader(ScriptEngine engine)
                : base(engine)
            {
                // Registers the methods marked with JSFunction on this instance; without it,
                // getStylesheetCode is not callable from script.
                this.PopulateFunctions();
            }

            [JSFunction(Name = "getStylesheetCode")]
            public static string GetStylesheetCode(string cssName)
            {
                return GetStylesheet(cssName);
            }
        }

        /// <summary>
        /// Variable for storing combined text files with JavaScript LESS preprocessor.
        /// </summary>
        private static string cachedTextFilesContent;
        /// <summary>
        /// Shared by all requests and created on first use, together with the compiler scripts that
        /// are executed into it.
        /// </summary>
        private static ScriptEngine engine;

        //Path to JavaScript preprocessor files 
        private static string mJavaScriptFilesPath = "CMSScripts/CMSModules/CMSLessCss";

        /// <summary>
        /// Setter and getter of path to JavaScript preprocessor files 
        /// </summary>
        public static string JavaScriptFilesPath
        {
            get
            {
                // Leading tilde or slash and a trailing slash are stripped so callers can prepend
                // "~/" and append "/file.js", e.g. "~/CMSScripts/X/" becomes "CMSScripts/X".
                return mJavaScriptFilesPath.TrimStart('~', '/').TrimEnd('/');
            }
            set
            {
                mJavaScriptFilesPath = value;
            }
        }

        /// <summary>
        /// Returns relative path to JavaScript files containing preprocessor
        /// </summary>
        private static string JavaScriptFilesRelativePhysicalPath
        {
            get
            {
                // Backslashes let the path be joined onto the physical application path on the
                // server.
                return JavaScriptFilesPath.Replace('/', '\\');
            }
        }
        
        //MESSAGE is value returned by less ErrorInstances        
        private const Int32 MESSAGE = 1;
        //ERRORTYPE is value returned by less ErrorInstances        
        private const Int32 ERRORTYPE = 0;
        //LINE is value returned by less ErrorInstances        
        private const Int32 LINE = 4;

        /// <summary>
        /// Initiate preprocessor plugin - registers the LESS CSS preprocessor
        /// </summary>
        public static void Init()
        {
            // Hands the compile, client script and error description callbacks to the stylesheet
            // provider under the "less" name and ".less" extension.
            CssStylesheetInfoProvider.RegisterCssPreprocessor("less", ".less", "LESS", ParseCss, RegisterClientScripts, GetErrorDescription);
        }

        /// <summary>
        /// This method adds necessary JavaScript files to page   
        /// </summary>
        private static void RegisterClientScripts()
        {
            var currentPage = PageContext.CurrentPage;
            ScriptHelper.RegisterModule(currentPage, UrlResolver.ResolveUrl("~/" + JavaScriptFilesPath + "/csspreprocessors.js"));

            // The client compiler builds stylesheet URLs by appending a stylesheet name to this
            // base, so the query must end with "stylesheetname=".
            string registerScript = @"
var urlBase = '" + UrlResolver.ResolveUrl("~/CMSPages/GetResource.ashx?dynamic=1&enableminification=0&resolveclienturls=0&stylesheetname=") + @"';";
            // register global variable for getting other CSS
            ScriptHelper.RegisterClientScriptBlock(currentPage, typeof(string), "GetCss", registerScript, true);

            if (RequestHelper.IsPostBack())
            {
                // If post back is in progress then client-side JavaScript must be added as inline script because it won't be executed if the script is in include file                   
                string jsFilePath = Path.Combine(CMS.Base.SystemContext.WebApplicationPhysicalPath, JavaScriptFilesRelativePhysicalPath + "\\lessclientside.js");
                string scriptCode = File.ReadAllText(jsFilePath);
                ScriptHelper.RegisterStartupScript(currentPage, typeof(string), "LessClientSideInline", scriptCode, true); 
            }
            else
            {
                ScriptHelper.RegisterClientScriptInclude(currentPage, typeof(string), "LessClientSide", UrlResolver.ResolveUrl("~/" + JavaScriptFilesPath + "/lessclientside.js"), true);
            }
        }

        /// <summary>
        /// Gets custom error description from error description returned by the client-side preprocessor.
        /// </summary>
        /// <param name="originalDescription">Error description returned by the client-side preprocessor.</param>
        private static string GetErrorDescription(string originalDescription)
        { 
            // Only descriptions tagged "err|" come from the compiler; anything else yields an
            // empty string.
            if (originalDescription.StartsWithCSafe("err|", true))
            {
                // LESS is thrown by the compiler, prepare more reasonable error info for the user

                // Format is err|<line number>|<error message>|<error type name>|<CSS code>[|<column number>|<file name>]
                // Example: err|17|Unrecognised input in /CMS/ output.css at line: 17|SyntaxError||      fade(@color, 92.5%)|||
                var parts = originalDescription.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                const string formatString = "{0} error on line {1}, column {2}: {3}";
                // Empty entries are dropped by the split, so the example becomes six parts: err,
                // line, message, type, code, column. The type, line, column and message are then
                // placed into the format.
                if (parts.Length == 6)
                {
                    // Column number and file name are specified, set them to the description
                    return String.Format(formatString, parts[3], parts[1], parts[5], parts[2]);
                }

                // Do not process try/catch wrapped errors, just remove err| tag and write the exception to the output
                return originalDescription.Substring(originalDescription.IndexOf('|') + 1);
            }

            return String.Empty;
        }

        /// <summary>
        /// Calls client-side LESS compiler using JavaScript engine.
        /// </summary>
        /// <param name="eventArgs">CSS preprocessing event args.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static string ParseCss(CssEventArgs eventArgs)
        {
            string result = String.Empty;            
            try
            {
                // The method is synchronized, so the setup runs once and requests never use the
                // engine at the same time.
                if (engine == null)
                {                    
                    engine = new ScriptEngine();
                    engine.ForceStrictMode = true;
                    engine.SetGlobalValue("StylesheetLoader", new StylesheetLoader(engine));                   
                }

                // The compiler scripts are read and executed only once; both must run before
                // GetCss can be called.
                if (cachedTextFilesContent == null)                
                {                     
                    var sb = new StringBuilder();

                    string pathToJsPreprocessor = Path.Combine(CMS.Base.SystemContext.WebApplicationPhysicalPath, JavaScriptFilesRelativePhysicalPath + "\\");
                    // lessc.js is appended before less-current.js, and both run as a single
                    // script.
                    sb.Append(File.ReadAllText(pathToJsPreprocessor + "lessc.js"));
                    sb.Append(File.ReadAllText(pathToJsPreprocessor + "less-current.js"));

                    cachedTextFilesContent = sb.ToString();
                    engine.Execute(cachedTextFilesContent);
                }

                var returnedObject = engine.CallGlobalFunction("GetCss", eventArgs.Code);
                // A returned error object is read by position from its own properties using the
                // ERRORTYPE, MESSAGE and LINE indexes; a null slot becomes 0 or an empty string.
                if (returnedObject is ObjectInstance &&
                     (((ObjectInstance)returnedObject).Prototype is ErrorInstance))
                {
                    ObjectInstance error = (ObjectInstance)returnedObject;
                    object[] values = error.Properties.Select(p => p.Value).ToArray();
                    Int32 errorLineNumber = Convert.ToInt32(values[LINE] != Null.Value ? values[LINE] : null);
                    string errorMessage = Convert.ToString(values[MESSAGE] != Null.Value ? values[MESSAGE] : null);
                    string errorType = Convert.ToString(values[ERRORTYPE] != Null.Value ? values[ERRORTYPE] : null);
                    eventArgs.ErrorMessage = String.Format("{0} error: {1}. Line {2}", errorType, errorMessage, errorLineNumber);
                }
                else
                {
                    result = Convert.ToString(returnedObject);   
                    // The compiler may also report failure as a string prefixed "err|"; the
                    // four-character prefix is removed and the rest becomes the error message,
                    // while the string is still returned as the result.
                    if (!String.IsNullOrEmpty(result) && result.StartsWith("err|", StringComparison.Ordinal))
                    {
                        eventArgs.ErrorMessage = result.Substring(4);
                    }                    
                }
            } 
            catch (JavaScriptException exception)
            {                      
                // Script exceptions are reported through the event args rather than rethrown, and
                // the result stays empty.
                eventArgs.ErrorMessage = exception.Message;           
            } 

            return result;
        }

        /// <summary>
        /// Get LESS stylesheet code by its codename.
        /// </summary>
        /// <param name="cssCodeName">Name of the CSS to retrieve.</param>
        private static string GetStylesheet(string cssCodeName)
        {
            string result = null;

            // Remove .less from the end of the string caused by @import lines referencing other stylesheets
            if (cssCodeName.EndsWith(".less", StringComparison.OrdinalIgnoreCase))
            {
                // Only the trailing ".less" is cut, so "my.lessons.less" becomes "my.lessons".
                cssCodeName = cssCodeName.Substring(0, cssCodeName.LastIndexOf(".less", StringComparison.OrdinalIgnoreCase));
            }
            
            CssStylesheetInfo lessStylesheetInfo = CssStylesheetInfoProvider.GetCssStylesheetInfo(cssCodeName);

            if (lessStylesheetInfo != null)
            {
                // Plain CSS stylesheets supply their text; others supply their dynamic code. A
                // missing stylesheet returns null to the compiler.
                result = lessStylesheetInfo.StylesheetDynamicLanguage.EqualsCSafe("plaincss") ? lessStylesheetInfo.StylesheetText : lessStylesheetInfo.StylesheetDynamicCode;                            
            }

            return result;      
        }     
    }
}
