/*
 * Base for filter loaders that can discard a stored resource. Deleter is built from the same info
 * and storage that the resource is cached with.
 */
using GeneratedCommon;
using WelneLio.Resource;
using WelneLio.Storage;

namespace WelneLio.Loader.Unity
{
    public abstract class DeletableFilterResourceLoader<TIn, TOut> : FilterResourceLoader<TIn, TOut>
    {
        protected StoragedResourceDeleter Deleter { get; }

        public DeletableFilterResourceLoader(IResourceLoader<TIn> loader, IResourceInfo info, IStorage storage) : base(loader)
        {
            Deleter = new StoragedResourceDeleter(info, storage);
        }
    }
}
