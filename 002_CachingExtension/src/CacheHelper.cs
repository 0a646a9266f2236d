/*
 * Gives lazy, locked access to a named AppFabric DataCache and a store-if-absent warm-up keyed by
 * a hash of the inputs. WarmupCache goes through the Cache property, so the first call creates the
 * cache connection. GetSerializedKey turns the inputs into a short key, and WarmupCache stores the
 * input array itself under that key when nothing is there yet.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.ApplicationServer.Caching;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace CachingExtension
{
  class CacheHelper
  {
    /// <summary>
    /// Created by InitCache only when _cache is still null, together with _cache.
    /// </summary>
    DataCacheFactory _cacheFactory;

    private DataCache _cache;

    readonly object _cacheLock = new object();

    /// <summary>
    /// Replaced by the constructor argument, so this default applies only before construction
    /// finishes.
    /// </summary>
    string _cacheName = "appFabricCache";

    public CacheHelper(string cacheName)
    {
      TracingLibrary.TraceEvents.AddEvent("Inside CacheHelper Ctor");
      _cacheName = cacheName;
    }

    public string CacheName
    {
      get { return _cacheName; }
    }

    public DataCache Cache
    {
      get
      {
        TracingLibrary.TraceEvents.AddEvent("Inside Cache property");
        // Checking for null inside the lock means concurrent first reads create one factory and
        // cache; if GetCache throws, _cache stays null and the next read tries again.
        lock (_cacheLock)
          if (_cache == null)
            InitCache();
        return _cache;
      }
    }

    void InitCache()
    {
      TracingLibrary.TraceEvents.AddEvent("Inside InitCache");
      _cacheFactory = new DataCacheFactory();
      try
      {
        _cache = _cacheFactory.GetCache(_cacheName);
      }
      catch (Exception ex)
      {
        // Any lookup failure is rethrown with a hint to create the cache, keeping the original
        // exception as the inner one.
        throw new ApplicationException(string.Format("Cache not found. Make sure you have created the cache using New-Cache command."), ex);
      }
    }

    public object WarmupCache(object[] inputs)
    {
      string serializedKey = GetSerializedKey(inputs);

      // An existing entry is returned unchanged; only a miss stores the inputs, with no expiry
      // argument.
      object returnValue = Cache.Get(serializedKey);
      if (returnValue != null)
        return returnValue;
      else
      {
        returnValue = inputs;
        Cache.Put(serializedKey, returnValue);

        return returnValue;
      }
    }

    string GetSerializedKey(object[] inputs)
    {

      StringBuilder cacheKey = new StringBuilder();

      foreach (object item in inputs)
      {
        XmlSerializer serializer = new XmlSerializer(item.GetType());
        MemoryStream memoryStream = new MemoryStream();
        serializer.Serialize(memoryStream, item);

        string s = Encoding.Default.GetString(memoryStream.GetBuffer());
        cacheKey.Append(s + "\r\n");
      }

      //Converting to MD5 to get a small key
      MD5 oMD5 = MD5.Create();

      byte[] hashBytes = oMD5.ComputeHash(Encoding.Default.GetBytes(cacheKey.ToString().Trim()));
      // MD5 yields exactly 16 bytes, the length this Guid constructor needs, so the key is a
      // 36-character Guid string.
      Guid hashGuid = new Guid(hashBytes);
      return hashGuid.ToString();
    }

  }
}
