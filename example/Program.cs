// Does the CMS's part for one stylesheet: the .less and .css files of its folder become
// stylesheets, the modules that the module's assembly registers start, and the "less"
// preprocessor compiles the given file. Prints the CSS, or the error on stderr with exit code 1.
using System;
using System.IO;
using CMS;
using CMS.DataEngine;
using CMS.LessCss;
using CMS.PortalEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(args[0]))))
        {
            bool isLess = file.EndsWith(".less", StringComparison.OrdinalIgnoreCase);
            if (isLess || file.EndsWith(".css", StringComparison.OrdinalIgnoreCase))
            {
                string code = File.ReadAllText(file);
                CssStylesheetInfoProvider.SetCssStylesheetInfo(new CssStylesheetInfo
                {
                    StylesheetName = Path.GetFileNameWithoutExtension(file),
                    StylesheetDynamicLanguage = isLess ? "less" : "plaincss",
                    StylesheetText = isLess ? null : code,
                    StylesheetDynamicCode = isLess ? code : null
                });
            }
        }

        foreach (RegisterModuleAttribute registration in typeof(LessCssModule).Assembly.GetCustomAttributes(typeof(RegisterModuleAttribute), false))
        {
            ((Module)Activator.CreateInstance(registration.Type)).Init();
        }

        var eventArgs = new CssEventArgs { Code = File.ReadAllText(args[0]) };
        string css = CssStylesheetInfoProvider.GetCssPreprocessor("less").Callback(eventArgs);
        if (eventArgs.ErrorMessage != null)
        {
            Console.Error.WriteLine(eventArgs.ErrorMessage);
            return 1;
        }
        Console.Write(css);
        return 0;
    }
}
