/*
 * Serves synchronous WCF calls from the cache when the same operation was already called with the
 * same arguments, and otherwise calls the wrapped invoker and caches its return value for the
 * configured time. The key comes from XML-serializing each argument, appending the operation name,
 * hashing with MD5 and formatting the 16 bytes as a Guid. The asynchronous entry points throw
 * NotSupportedException.
 */
using System;
using System.Linq;

using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel.Description;
using System.Text;
using System.Xml.Serialization;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using Microsoft.ApplicationServer.Caching;

namespace CachingExtension
{
  public class CachingOperationInvoker : IOperationInvoker
  {
    IOperationInvoker _innerOperationInvoker;
    string _cacheName = string.Empty;
    TimeSpan _timeOut;
    CacheHelper _cacheHelper;
    string _operationName;

    public CachingOperationInvoker(IOperationInvoker innerOperationInvoker, string cacheName,TimeSpan timeOut,string operationName)
    {
      TracingLibrary.TraceEvents.AddEvent("Inside CachingOperationInvoker ctor");

      _innerOperationInvoker = innerOperationInvoker;
      _cacheName = cacheName;
      _timeOut = timeOut;
      _operationName = operationName;
      // Each invoker has its own helper; nothing connects to the cache until the first Cache read
      // in Invoke.
      _cacheHelper = new CacheHelper(_cacheName);
    }

    public object[] AllocateInputs()
    {
      return _innerOperationInvoker.AllocateInputs();
    }

    public object Invoke(object instance, object[] inputs, out object[] outputs)
    {
      Trace.WriteLine("Inside CachingOperationInvoker Invoke Method");

      string serializedKey = GetSerializedKey(inputs);

      // A null from Get counts as a miss, so an operation returning null is invoked on every call.
      object returnValue = _cacheHelper.Cache.Get(serializedKey);
      if (returnValue != null)
      {
        // On a hit only the return value comes from the cache; out and ref values are not stored,
        // so outputs is empty.
        outputs = new object[0];
        return returnValue;
      }
      else
      {
        returnValue = _innerOperationInvoker.Invoke(instance, inputs, out outputs);

        // The expiry from the attribute is applied here, one minute unless configured otherwise.
        _cacheHelper.Cache.Put(serializedKey, returnValue, _timeOut);

        return returnValue;
      }
    }

    public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
    {
      throw new NotSupportedException();
    }

    public bool IsSynchronous
    {
      get
      {
        // Reports the wrapped invoker's mode unchanged.
        return _innerOperationInvoker.IsSynchronous;
      }     
    }

    string GetSerializedKey(object[] inputs)
    {
      Trace.WriteLine("Inside GetSerializedKey");

      StringBuilder cacheKey = new StringBuilder();

      foreach (object item in inputs)
      {
        // A null argument is serialized as a nil object, so it gets a key of its own.
        XmlSerializer serializer = new XmlSerializer(item == null ? typeof(object) : item.GetType());
        MemoryStream memoryStream = new MemoryStream();
        serializer.Serialize(memoryStream, item);

        string s = Encoding.Default.GetString(memoryStream.GetBuffer());

        cacheKey.Append(s+"\r\n");

      }
      // Added after all arguments, so the same arguments sent to two operations hash to different
      // keys.
      cacheKey.Append(_operationName);

      //Converting to MD5 to get a small key
      MD5 oMD5 = MD5.Create();

      byte[] hashBytes = oMD5.ComputeHash(Encoding.Default.GetBytes(cacheKey.ToString().Trim()));
      // The 16-byte MD5 hash fills a Guid exactly, giving a fixed-length string key.
      Guid hashGuid = new Guid(hashBytes);
      return hashGuid.ToString();
    }
  }
}
