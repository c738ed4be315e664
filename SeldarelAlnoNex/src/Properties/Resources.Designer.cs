using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using global::System.CodeDom.Compiler;
using global::System.Runtime.CompilerServices;

namespace Seldarel.AlnoNex.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(Resources.resourceMan, null))
                {
                    Resources.resourceMan = new ResourceManager("Seldarel.AlnoNex.Properties.Resources", typeof(Resources).Assembly);
                }
                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }
            set
            {
                Resources.resourceCulture = value;
            }
        }

        internal Resources()
        {
        }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;
    }
}
