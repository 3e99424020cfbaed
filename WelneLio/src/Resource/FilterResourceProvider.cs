/*
 * Wraps another IResourceProvider so that a subclass can run a hook before each load and reshape
 * each result after it; both hooks do nothing by default. A load stays synchronous up to the inner
 * call while BeginLoad has already completed, and switches to an async method only when it has
 * not. Dispose passes through to the inner provider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelneLio.Resource
{
    /// <summary>
    /// Passes loads on to an inner provider, with BeginLoad before and EndLoad after each one.
    /// As the providers do, a load that the inner provider has nothing for answers a null task.
    /// </summary>
    public abstract class FilterResourceProvider : IResourceProvider
    {
        protected IResourceProvider Inner { get; }

        protected FilterResourceProvider(IResourceProvider inner)
        {
            Inner = inner;
        }

        protected virtual Task BeginLoad(string path)
        {
            return Task.CompletedTask;
        }

        protected virtual Task<T> EndLoad<T>(string path, T result)
        {
            return Task.FromResult(result);
        }

        public virtual Task<T> LoadAsync<T>(string path)
        {
            return Load(path, () => Inner.LoadAsync<T>(path));
        }

        public virtual Task<IEnumerable<T>> LoadAllAsync<T>(string path)
        {
            return Load(path, () => Inner.LoadAllAsync<T>(path));
        }

        private Task<T> Load<T>(string path, Func<Task<T>> load)
        {
            // A completed BeginLoad keeps the synchronous path: GetResult rethrows its fault here,
            // so Load throws instead of returning a faulted task.
            var begin = BeginLoad(path);
            if (!begin.IsCompleted)
                return LoadAfter(begin, path, load);

            begin.GetAwaiter().GetResult();
            var task = load();
            // A null inner task is handed back as null, and EndLoad never sees it.
            return task == null ? null : End(path, task);
        }

        private async Task<T> LoadAfter<T>(Task begin, string path, Func<Task<T>> load)
        {
            await begin;
            var task = load();
            // A Task already exists at this point, so a null inner task becomes a task of
            // default(T) and EndLoad is skipped.
            return task == null ? default(T) : await End(path, task);
        }

        private async Task<T> End<T>(string path, Task<T> task)
        {
            return await EndLoad(path, await task);
        }

        public virtual void Dispose()
        {
            Inner.Dispose();
        }
    }
}
