/*
 * Puts a given input array into the "appFabricCache" cache once per process, using a static flag;
 * later calls only write a trace event.
 */
namespace CachingExtension
{
    public static class WarmupCache
    {
      private static bool _loaded;
      private static CacheHelper _cacheHelper;
    
      public static void Load(object[] inputs)
      {
        TracingLibrary.TraceEvents.AddEvent("TestCache.Load() loading cache");

        if (!_loaded)
        {
          _cacheHelper = new CacheHelper("appFabricCache");
          _cacheHelper.WarmupCache(inputs);
          _loaded = true;
        }
      }
    }
  }
