using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using global::System.CodeDom.Compiler;
using global::System.Runtime.CompilerServices;

namespace Seldarel.AlnoNex
{
    /// <summary>
    /// The strings of language.resx; the culture's own language.xx.resx, where there is one,
    /// takes precedence.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class language
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(language.resourceMan, null))
                    language.resourceMan = new ResourceManager("Seldarel.AlnoNex.language", typeof(language).Assembly);
                return language.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return language.resourceCulture; }
            set { language.resourceCulture = value; }
        }

        internal language()
        {
        }

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static string BattReadFailed
        {
            get { return language.ResourceManager.GetString("BattReadFailed", language.resourceCulture); }
        }

        internal static string BattSpgLo
        {
            get { return language.ResourceManager.GetString("BattSpgLo", language.resourceCulture); }
        }

        internal static string BattSpgLoHeader
        {
            get { return language.ResourceManager.GetString("BattSpgLoHeader", language.resourceCulture); }
        }

        internal static string Battery
        {
            get { return language.ResourceManager.GetString("Battery", language.resourceCulture); }
        }

        internal static string CultureAutoDetect
        {
            get { return language.ResourceManager.GetString("CultureAutoDetect", language.resourceCulture); }
        }

        internal static string Deutsch
        {
            get { return language.ResourceManager.GetString("Deutsch", language.resourceCulture); }
        }

        internal static string Englisch
        {
            get { return language.ResourceManager.GetString("Englisch", language.resourceCulture); }
        }

        internal static string Firmware
        {
            get { return language.ResourceManager.GetString("Firmware", language.resourceCulture); }
        }

        internal static string Form_LogIt_Aktion_fehlgeschlagen
        {
            get { return language.ResourceManager.GetString("Form_LogIt_Aktion_fehlgeschlagen", language.resourceCulture); }
        }

        internal static string Form_LogIt_Kommunikationsfehler
        {
            get { return language.ResourceManager.GetString("Form_LogIt_Kommunikationsfehler", language.resourceCulture); }
        }

        internal static string Form_LogIt_TTP_Kommunikationsfehler
        {
            get { return language.ResourceManager.GetString("Form_LogIt_TTP_Kommunikationsfehler", language.resourceCulture); }
        }

        internal static string Form_LogIt_TTP_SetChannelRF_Fehlgeschlagen
        {
            get { return language.ResourceManager.GetString("Form_LogIt_TTP_SetChannelRF_Fehlgeschlagen", language.resourceCulture); }
        }

        internal static string Form_LogIt_TTP_detektiert
        {
            get { return language.ResourceManager.GetString("Form_LogIt_TTP_detektiert", language.resourceCulture); }
        }

        internal static string Form_Repeater_Uebertragungsfehler
        {
            get { return language.ResourceManager.GetString("Form_Repeater_Uebertragungsfehler", language.resourceCulture); }
        }

        internal static string Form_Repeater_Uebertragungsfehler_Konfiguration
        {
            get { return language.ResourceManager.GetString("Form_Repeater_Uebertragungsfehler_Konfiguration", language.resourceCulture); }
        }

        internal static string Form_Repeater_Uebertragungsfehler_Modul
        {
            get { return language.ResourceManager.GetString("Form_Repeater_Uebertragungsfehler_Modul", language.resourceCulture); }
        }

        internal static string Form_Repeater_Uebertragungsfehler_nur_lokal
        {
            get { return language.ResourceManager.GetString("Form_Repeater_Uebertragungsfehler_nur_lokal", language.resourceCulture); }
        }

        internal static string Franzoesisch
        {
            get { return language.ResourceManager.GetString("Franzoesisch", language.resourceCulture); }
        }

        internal static string GermanSet
        {
            get { return language.ResourceManager.GetString("GermanSet", language.resourceCulture); }
        }

        internal static string Kommunikationsfehler
        {
            get { return language.ResourceManager.GetString("Kommunikationsfehler", language.resourceCulture); }
        }

        internal static string ModuleID
        {
            get { return language.ResourceManager.GetString("ModuleID", language.resourceCulture); }
        }

        internal static string NeustartWegenSprachwechsel
        {
            get { return language.ResourceManager.GetString("NeustartWegenSprachwechsel", language.resourceCulture); }
        }

        internal static string NeustartWegenSprachwechselHeader
        {
            get { return language.ResourceManager.GetString("NeustartWegenSprachwechselHeader", language.resourceCulture); }
        }

        internal static string Polnisch
        {
            get { return language.ResourceManager.GetString("Polnisch", language.resourceCulture); }
        }

        internal static string PressGO
        {
            get { return language.ResourceManager.GetString("PressGO", language.resourceCulture); }
        }

        internal static string RepNum
        {
            get { return language.ResourceManager.GetString("RepNum", language.resourceCulture); }
        }

        internal static string Startdate
        {
            get { return language.ResourceManager.GetString("Startdate", language.resourceCulture); }
        }

        internal static string TTP_nicht_angeschlossen
        {
            get { return language.ResourceManager.GetString("TTP_nicht_angeschlossen", language.resourceCulture); }
        }

        internal static string TTP_über_Port
        {
            get { return language.ResourceManager.GetString("TTP_über_Port", language.resourceCulture); }
        }

        internal static string Vorgang_Wiederholen
        {
            get { return language.ResourceManager.GetString("Vorgang_Wiederholen", language.resourceCulture); }
        }

        internal static string WriteModuleStartDateFailed
        {
            get { return language.ResourceManager.GetString("WriteModuleStartDateFailed", language.resourceCulture); }
        }

        internal static string WriteTTRStartDateFailed
        {
            get { return language.ResourceManager.GetString("WriteTTRStartDateFailed", language.resourceCulture); }
        }
    }
}
