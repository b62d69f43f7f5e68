// Namespaces of the host application that the parts import but take nothing from. A namespace
// is seen from another assembly only through a type in it, so each holds an internal one.
namespace Finkit.ManicTime.Client.Main.Plugins { internal static class Imported { } }
namespace Finkit.ManicTime.Client.Main.Presenters { internal static class Imported { } }
namespace Finkit.ManicTime.Client.Main.Wizard { internal static class Imported { } }
namespace Finkit.ManicTime.Common.Servers.Repositories { internal static class Imported { } }
namespace Finkit.ManicTime.Common.Translation { internal static class Imported { } }
namespace Finkit.ManicTime.Common.Utilities { internal static class Imported { } }
namespace Finkit.ManicTime.Plugins.Collections { internal static class Imported { } }
namespace Finkit.ManicTime.Plugins.Documents { internal static class Imported { } }
namespace Finkit.ManicTime.Plugins.Events { internal static class Imported { } }
namespace Finkit.ManicTime.Plugins.Plugins { internal static class Imported { } }
namespace Finkit.ManicTime.Plugins.TimelineStatus { internal static class Imported { } }
namespace Finkit.ManicTime.Shared { internal static class Imported { } }
