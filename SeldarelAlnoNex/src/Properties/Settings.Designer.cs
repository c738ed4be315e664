using global::System.CodeDom.Compiler;
using global::System.Configuration;
using global::System.Diagnostics;
using global::System.Runtime.CompilerServices;

namespace Seldarel.AlnoNex.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default => Settings.defaultInstance;

        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());
    }
}
