// Stand-in for MvvmCross's Mvx service locator: a registry of singletons, by type.
using System;
using System.Collections.Concurrent;

namespace MvvmCross.Platform
{
  public static class Mvx
  {
    private static readonly ConcurrentDictionary<Type, object> _singletons = new ConcurrentDictionary<Type, object>();

    public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
    {
      _singletons[typeof(TInterface)] = instance;
    }

    public static TInterface Resolve<TInterface>() where TInterface : class
    {
      if (_singletons.TryGetValue(typeof(TInterface), out var instance)) {
        return (TInterface)instance;
      }
      // This stub throws InvalidOperationException here, where MvvmCross throws its own resolve
      // exception.
      throw new InvalidOperationException($"Mvx: nothing registered for {typeof(TInterface)}");
    }
  }
}
