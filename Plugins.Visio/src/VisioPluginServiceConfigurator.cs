/*
 * Registers VisioRetriever as the singleton document retriever in the dependency injection
 * container, so one instance answers every request for that service.
 */
using JetBrains.Annotations;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.Visio;

[UsedImplicitly]
public class VisioPluginServiceConfigurator : IServiceConfigurator
{
   #region Public Methods
   public void ConfigureServices(IServiceCollection services)
   {
      services.AddSingleton<IDocumentRetreiver, VisioRetriever>();
   }
   #endregion
}
