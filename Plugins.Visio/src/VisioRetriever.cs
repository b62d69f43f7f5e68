/*
 * Supplies the current Visio document for application tracking. CheckForProcess accepts a process
 * only when its name is VISIO in any letter case. GetDocumentInfo then binds to the running Visio
 * COM application, reads the Name of its active object through a dynamic wrapper, and turns that
 * name into a DocumentInfo. The application COM reference is released in a finally block on every
 * exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using JetBrains.Annotations;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio;

[UsedImplicitly]
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.SameProcessIdDifferentTitle)]
public class VisioRetriever : DocumentRetreiverBase
{
   #region Constants
   private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
   #endregion

   #region Public Methods
   protected override bool CheckForProcess(ApplicationInfo application)
   {
      return string.Equals(application.ProcessName, "VISIO", StringComparison.OrdinalIgnoreCase);
   }
   #endregion

   #region Non-Public Methods
   [UsedImplicitly]
   private DocumentInfo? GetDocumentInfo()
   {
      DocumentInfo? documentInfo = null;
      dynamic? application = null;

      try
      {
         application = MarshalEx.GetActiveObject("Visio.Application");

         dynamic activeObject = ReflectionDynamicWrapperExtension.GetDynamicWrapper(application).ActiveObject;
         dynamic name = ReflectionDynamicWrapperExtension.GetDynamicWrapper(activeObject).Name;

         // A null or empty name yields null, and the finally block still releases the COM object.
         if (string.IsNullOrEmpty(name))
            return null;

         // For a name of C:\Plans\floor.vsdx, the group is floor.vsdx and the document name keeps
         // the full string.
         documentInfo = new DocumentInfo
         {
            DocumentGroupName = Path.GetFileName(name),
            DocumentName = name
         };

         documentInfo.DocumentType = "Email";
      }
      finally
      {
         if (application != null)
            Marshal.ReleaseComObject(application);
      }

      return documentInfo;
   }

   private readonly Dictionary<string, DocumentInfo> m_cachedDocumentInfo = new();
   #endregion
}
