using System.Threading.Tasks;
using GeneratedCommon;

namespace WelneLio.Loader
{
    /// <summary>
    /// Base of the loaders: the typed LoadAsync also answers the untyped one.
    /// </summary>
    public abstract class ResourceLoader<T> : IResourceLoader<T>
    {
        public IResourceInfo ResourceInfo { get; }

        protected ResourceLoader(IResourceInfo info)
        {
            ResourceInfo = info;
        }

        public abstract Task<T> LoadAsync();

        async Task<object> IResourceLoader.LoadAsync()
        {
            return await LoadAsync();
        }
    }

    /// <summary>
    /// A loader that turns what an inner loader gives (TIn) into TOut; it loads the same resource.
    /// </summary>
    public abstract class FilterResourceLoader<TIn, TOut> : ResourceLoader<TOut>
    {
        protected IResourceLoader<TIn> Loader { get; }

        protected FilterResourceLoader(IResourceLoader<TIn> loader) : base(loader.ResourceInfo)
        {
            Loader = loader;
        }
    }
}
