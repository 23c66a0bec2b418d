// Stand-in for MvvmCross's plug-in interfaces and manager. The manager loads a plug-in's platform
// adaptation: the class "<loader's namespace>.<platform>.Plugin" in the assembly
// "<loader's assembly>.<platform>".
using System;
using System.Collections.Generic;

namespace MvvmCross.Platform.Plugins
{
  public interface IMvxPlugin
  {
    void Load();
  }

  public interface IMvxPluginLoader
  {
    void EnsureLoaded();
  }

  public interface IMvxPluginManager
  {
    void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader;
  }

  public class MvxPluginManager : IMvxPluginManager
  {
    private readonly string _platformName;
    private readonly HashSet<Type> _loaded = new HashSet<Type>();

    public MvxPluginManager(string platformName)
    {
      _platformName = platformName;
    }

    public void EnsurePlatformAdaptionLoaded<T>() where T : IMvxPluginLoader
    {
      lock (_loaded) {
        if (_loaded.Contains(typeof(T))) {
          return;
        }
        var name = $"{typeof(T).Namespace}.{_platformName}.Plugin, {typeof(T).Assembly.GetName().Name}.{_platformName}";
        var pluginType = Type.GetType(name, throwOnError: false);
        if (pluginType == null) {
          throw new InvalidOperationException($"MvxPluginManager: no platform adaptation {name} for {typeof(T)}");
        }
        ((IMvxPlugin)Activator.CreateInstance(pluginType)).Load();
        _loaded.Add(typeof(T));
      }
    }
  }
}
