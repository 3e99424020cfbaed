/*
 * Loads the resource described by ResourceInfo; the generic form redeclares LoadAsync to return a
 * typed result instead of object.
 */
using System.Threading.Tasks;

namespace WelneLio.Loader
{
    public interface IResourceLoader
    {
        GeneratedCommon.IResourceInfo ResourceInfo { get; }
        Task<object> LoadAsync();
    }

    public interface IResourceLoader<T> : IResourceLoader
    {
        new Task<T> LoadAsync();
    }
}
