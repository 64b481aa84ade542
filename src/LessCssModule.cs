/*
 * Registers the module through the assembly attribute. When the module initializes, it runs the
 * base setup and then hooks the LESS preprocessor into stylesheet handling.
 */
using CMS.Core;
using CMS.DataEngine;

[assembly: CMS.RegisterModule(typeof(CMS.LessCss.LessCssModule))]

namespace CMS.LessCss
{
    public class LessCssModuleMetadata : ModuleMetadata
    {
        public LessCssModuleMetadata() : base("JurassicLessModule") { }
    }

    public class LessCssModule : Module
    {
        public LessCssModule()
            : base(new LessCssModuleMetadata(), false)
        {
        }

        protected override void OnInit()
        {
            base.OnInit();

            // Registers the "less" preprocessor with its compile, client-script and
            // error-description callbacks.
            JurassicLess.Init();
        }
    }
}
