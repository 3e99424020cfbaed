/*
 * Loads resources by path into typed results, singly or as a collection; the writable variant also
 * stores an object at a path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelneLio.Resource
{
    public interface IResourceProvider : IDisposable
    {
        Task<T> LoadAsync<T>(string path);
        Task<IEnumerable<T>> LoadAllAsync<T>(string path);
    }

    public interface IWritableResourceProvider : IResourceProvider, IDisposable
    {
        Task WriteAsync(string path, object obj);
    }
}
