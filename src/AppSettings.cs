using System.Windows.Input;

namespace ORSMPad
{
    /// <summary>
    /// The user's settings, saved by the main window to settings.json.
    /// </summary>
    public class AppSettings
    {
        public bool RunOnStartup { get; set; }
        public bool MinimizeOnLaunch { get; set; }
        public bool RegisterSendTo { get; set; }
        public bool AutoFillBlankItems { get; set; }
        public bool CollaborationMode { get; set; }
        /// <summary>"Minimize" or "None".</summary>
        public string EscAction { get; set; } = "Minimize";
        /// <summary>"Dark" or "Light".</summary>
        public string Theme { get; set; } = "Dark";
        public ModifierKeys HotkeyModifiers { get; set; }
        /// <summary>Key.None registers no hotkey.</summary>
        public Key HotkeyKey { get; set; }
        public string? HotkeyDisplayText { get; set; }
    }
}
