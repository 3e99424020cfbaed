/*
 * Asynchronously loads one named resource of a given runtime Type, or all resources of that type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelneLio.Resource
{
    public interface IResourcePackage
    {
        Task<object> LoadAsync(string name, Type type);
        Task<IEnumerable<object>> LoadAllAsync(Type type);
    }
}
