// Stand-in for the host application's document tracking: the host asks every registered
// IDocumentRetreiver what document the active window shows. The host is not available here.
using System.Reflection;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; } = "";

        public string WindowTitle { get; set; } = "";

        public int? ProcessId { get; set; }

        public nint WindowHandle { get; set; }

        public int ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public string? DocumentGroupName { get; set; }

        public string? DocumentName { get; set; }

        public string? DocumentType { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        SameProcessIdDifferentTitle,
        DontCache
    }

    /// <summary>How the host caches a retriever's answers, and where it asks it among the others.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }

        public int CallOrder { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>
    /// Asks CheckForProcess, then the subclass's GetDocumentInfo, found by name; an exception is
    /// logged and gives no document.
    /// </summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        protected abstract bool CheckForProcess(ApplicationInfo application);

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            if (!CheckForProcess(application))
                return null;
            try
            {
                var method = GetType().GetMethod("GetDocumentInfo", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!;
                return (DocumentInfo?)method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ApplicationLog.WriteError(e.InnerException!);
                return null;
            }
        }
    }
}
