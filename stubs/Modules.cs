// Stand-in of the CMS host's module API: the host finds modules through RegisterModuleAttribute,
// creates them and calls Init.
using System;

namespace CMS
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class RegisterModuleAttribute : Attribute
    {
        public RegisterModuleAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }
}

namespace CMS.Core
{
    public class ModuleMetadata
    {
        public ModuleMetadata(string name)
        {
        }
    }
}

namespace CMS.DataEngine
{
    public abstract class Module
    {
        protected Module(CMS.Core.ModuleMetadata metadata, bool installable)
        {
        }

        /// <summary>
        /// Called by the host once it has created the module.
        /// </summary>
        public void Init()
        {
            OnInit();
        }

        protected virtual void OnInit()
        {
        }
    }
}
