/*
 * Builds the plain .NET file service and a helper on the already registered SQLite connection
 * factory. It then registers both, plus a database service built from them, as Mvx singletons.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Sqlite;

namespace QuasaDex.Data.Sqlite.DotNet
{
  /// <summary>
  /// Registers the database services for plain .NET; loaded through PluginLoader.EnsureLoaded.
  /// </summary>
  public class Plugin : IMvxPlugin
  {
    public void Load()
    {
      var fileService = new NMDatabaseFileService();
      var helperService = new NMDatabaseHelperService(Mvx.Resolve<IMvxSqliteConnectionFactory>());
      Mvx.RegisterSingleton<INMDatabaseFileService>(fileService);
      Mvx.RegisterSingleton<INMDatabaseHelperService>(helperService);
      // The service is given the same helper and file service instances that Mvx hands out.
      Mvx.RegisterSingleton<INMDatabaseService>(new NMDatabaseService(helperService, fileService));
    }
  }
}
