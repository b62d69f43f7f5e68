// Stand-in for the host's UI Automation helper (Plugins.Common): walks a window's element tree
// through the UIAComWrapper stand-in.
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    public class AutomationNodeRule(ControlType controlType)
    {
        public ControlType ControlType { get; } = controlType;
    }

    /// <summary>
    /// From a window's element, each rule takes the first child of its control type; the text of
    /// the last element is the value, null when a step finds nothing.
    /// </summary>
    public class AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool logMisses)
    {
        public string? GetTextValue(nint windowHandle)
        {
            var element = AutomationElement.FromHandle(windowHandle);
            foreach (var rule in rules)
            {
                element = element?.FindFirstChild(rule.ControlType);
                if (element == null)
                {
                    if (logMisses)
                        logger.LogDebug("No {ControlType} element in window {Handle}", rule.ControlType.ProgrammaticName, windowHandle);
                    return null;
                }
            }
            return element?.Text;
        }
    }
}
