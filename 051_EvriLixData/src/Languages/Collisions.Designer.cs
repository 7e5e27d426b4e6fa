using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace EvriLix.Data.Languages
{
    /// <summary>
    /// The texts of the file collision dialog (Collisions.resx).
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Collisions
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Collisions()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EvriLix.Data.Languages.Collisions", typeof(Collisions).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string Newer => ResourceManager.GetString("Newer", resourceCulture);
    }
}
