// Stand-in for the UIAComWrapper package (Windows UI Automation), which is not served and has no
// UI to read on this OS: each window handle has an element tree that the example registers.
using System.Collections.Concurrent;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Window = new(nameof(Window));
        public static readonly ControlType Pane = new(nameof(Pane));
        public static readonly ControlType Group = new(nameof(Group));
        public static readonly ControlType Custom = new(nameof(Custom));
        public static readonly ControlType Edit = new(nameof(Edit));

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }
    }

    public class AutomationElement(ControlType controlType, string? text = null)
    {
        private static readonly ConcurrentDictionary<nint, AutomationElement> Windows = new();

        public ControlType ControlType { get; } = controlType;

        public string? Text { get; } = text;

        public List<AutomationElement> Children { get; } = [];

        public static void Register(nint windowHandle, AutomationElement window) => Windows[windowHandle] = window;

        public static AutomationElement? FromHandle(nint windowHandle) => Windows.GetValueOrDefault(windowHandle);

        public AutomationElement? FindFirstChild(ControlType controlType) => Children.FirstOrDefault(c => c.ControlType == controlType);
    }
}
