/*
 * Starts the modules registered on the LessCssModule assembly, takes the "less" preprocessor and
 * stores two stylesheets that the compiled code imports by name. Compile runs code through the
 * preprocessor's callback and returns the CSS along with any error left on the event args.
 * RenderClientScripts sets the postback flag and a new current page, has the preprocessor register
 * its scripts, then renders that page to HTML. The static constructor runs once, so every test
 * shares the same preprocessor and stylesheets.
 */
using System;
using System.IO;
using System.Web.UI;
using CMS;
using CMS.DataEngine;
using CMS.Helpers;
using CMS.LessCss;
using CMS.PortalEngine;
using Xunit;

public class LessCssTests
{
    private static readonly CssPreprocessor less;

    // Starts the modules as the CMS does and stores the stylesheets that the tests import.
    static LessCssTests()
    {
        foreach (RegisterModuleAttribute registration in typeof(LessCssModule).Assembly.GetCustomAttributes(typeof(RegisterModuleAttribute), false))
        {
            ((Module)Activator.CreateInstance(registration.Type)).Init();
        }
        // If no started module registered "less", this is null and every test fails.
        less = CssStylesheetInfoProvider.GetCssPreprocessor("less");
        // The import at 351 names this as "base.lessons.less" and needs @size to resolve, so only
        // the final extension is dropped and the inner dot stays.
        CssStylesheetInfoProvider.SetCssStylesheetInfo(new CssStylesheetInfo { StylesheetName = "base.lessons", StylesheetDynamicLanguage = "less", StylesheetDynamicCode = "@size: 10px;" });
        CssStylesheetInfoProvider.SetCssStylesheetInfo(new CssStylesheetInfo { StylesheetName = "reset", StylesheetDynamicLanguage = "plaincss", StylesheetText = "p { margin: 0; }" });
    }

    private static string Compile(string code, out string errorMessage)
    {
        var eventArgs = new CssEventArgs { Code = code };
        string css = less.Callback(eventArgs);
        // Errors come back on the event args, not as exceptions, so they are read after the
        // callback returns.
        errorMessage = eventArgs.ErrorMessage;
        return css;
    }

    private static string RenderClientScripts(bool isPostBack)
    {
        // RegisterClientScripts reads these host statics, so they must be set first. A new page
        // keeps the keys registered by earlier tests from suppressing these scripts.
        RequestHelper.CurrentRequestIsPostBack = isPostBack;
        PageContext.CurrentPage = new Page();
        less.RegisterClientScripts();
        var writer = new StringWriter();
        PageContext.CurrentPage.RenderControl(new HtmlTextWriter(writer));
        return writer.ToString();
    }

    [Fact]
    public void ModuleStartRegistersLessPreprocessor()
    {
        Assert.Equal(".less", less.Extension);
        Assert.Equal("LESS", less.DisplayName);
    }

    [Fact]
    public void CompilesVariablesNestingAndImportsOfLessAndPlainCss()
    {
        string errorMessage;
        string css = Compile("@import \"base.lessons.less\";\n@import \"reset\";\n.a { width: @size * 2; .b { color: red; } }", out errorMessage);

        Assert.Null(errorMessage);
        // @size is 10px, so width is 20px. The nested .b becomes ".a .b", and the imported reset
        // rule comes first.
        Assert.Equal("p {\n  margin: 0;\n}\n.a {\n  width: 20px;\n}\n.a .b {\n  color: red;\n}\n", css);
    }

    [Theory]
    [InlineData(".a {\n  color: red;\n}}", "Parse error: missing opening `{`. Line 3")]
    [InlineData(".a {\n  color: @missing;\n}", "Name error: variable @missing is undefined. Line 2")]
    [InlineData(".a {}\n@import \"missing\";", "File error: 'missing.less' wasn't found. Line 2")]
    public void InvalidLessGivesErrorAndEmptyResult(string code, string expectedError)
    {
        string errorMessage;
        string css = Compile(code, out errorMessage);

        Assert.Equal(expectedError, errorMessage);
        // On error the result is an empty string, not null.
        Assert.Equal("", css);
    }

    [Fact]
    public void JavaScriptFilesPathDropsTildeAndSlashes()
    {
        JurassicLess.JavaScriptFilesPath = "~/CMSScripts/CMSModules/CMSLessCss/";

        Assert.Equal("CMSScripts/CMSModules/CMSLessCss", JurassicLess.JavaScriptFilesPath);
    }

    [Fact]
    public void ClientScriptsAreIncludedInThePage()
    {
        string html = RenderClientScripts(false);

        Assert.Contains("src=\"/CMSScripts/CMSModules/CMSLessCss/csspreprocessors.js\"", html);
        Assert.Contains("var urlBase = '/CMSPages/GetResource.ashx?dynamic=1&enableminification=0&resolveclienturls=0&stylesheetname=';", html);
        Assert.Contains("src=\"/CMSScripts/CMSModules/CMSLessCss/lessclientside.js\"", html);
    }

    [Fact]
    public void ClientScriptIsInlineAfterPostBack()
    {
        string html = RenderClientScripts(true);

        Assert.Contains(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CMSScripts/CMSModules/CMSLessCss/lessclientside.js")), html);
        Assert.DoesNotContain("lessclientside.js", html);
    }

    [Fact]
    public void ErrorDescriptionFormatsCompilerErrors()
    {
        // The pipe-separated fields give the line (3), message, kind (Syntax) and column (5). A
        // two-field form passes its text through, and text without "err|" gives "".
        Assert.Equal("Syntax error on line 3, column 5: Unrecognised input", less.GetErrorDescription("err|3|Unrecognised input|Syntax|  a b|5|"));
        Assert.Equal("File error: 'x' wasn't found", less.GetErrorDescription("err|File error: 'x' wasn't found"));
        Assert.Equal("", less.GetErrorDescription("p { color: red; }"));
    }
}
