// Stand-in for the AppFabric cache client (Microsoft.ApplicationServer.Caching): no registry serves it and
// its cache cluster can't be had here. Only the members this project calls; the items are kept in
// System.Runtime.Caching.MemoryCache, shared by every DataCache of one name in the process.
using System;
using System.Runtime.Caching;

namespace Microsoft.ApplicationServer.Caching
{
  public class DataCacheFactory
  {
    public DataCache GetCache(string cacheName)
    {
      if (string.IsNullOrEmpty(cacheName))
        throw new ArgumentException("No cache has an empty name.", "cacheName");
      return new DataCache(cacheName);
    }
  }

  public class DataCache
  {
    readonly string _prefix;

    internal DataCache(string cacheName)
    {
      _prefix = cacheName + "/";
    }

    public object Get(string key)
    {
      return MemoryCache.Default.Get(_prefix + key);
    }

    public void Put(string key, object value)
    {
      MemoryCache.Default.Set(_prefix + key, value, ObjectCache.InfiniteAbsoluteExpiration);
    }

    public void Put(string key, object value, TimeSpan timeout)
    {
      MemoryCache.Default.Set(_prefix + key, value, DateTimeOffset.Now + timeout);
    }
  }
}
