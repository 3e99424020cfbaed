/*
 * Loads assets synchronously with Unity's Resources API and wraps them in completed tasks. A
 * missing asset gives a null Task instead of a task holding null, so callers must test the task
 * itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using UnityEngine;

namespace WelneLio.Resource.Unity
{
    public class UnityResourcesResourceProvider : IResourceProvider
    {
        public string RootPath { get; set; }

        string GetFullPath(string path)
        {
            // With RootPath null the path is used as given; otherwise Path.Combine joins it under
            // RootPath.
            return RootPath == null ? path : Path.Combine(RootPath, path);
        }

        private Task<object> LoadAsyncInternal(string path, System.Type type)
        {
            var fullPath = GetFullPath(path);
            // Resources paths are relative to a Resources folder and leave out the file extension.
            var result = Resources.Load(fullPath, type);
            return (result == null) ? null : Task.FromResult<object>(result);
        }

        public Task<T> LoadAsync<T>(string path)
        {
            Task<object> task = LoadAsyncInternal(path, typeof(T));

            Task<T> result;
            if (task == null)
            {
                result = null;
            }
            else
                result = task.OnSuccess(r => (T)r);
            return result;
        }

        private Task<IEnumerable<object>> LoadAllAsyncInternal(string path, System.Type type)
        {
            var fullPath = GetFullPath(path);
            var result = Resources.LoadAll(fullPath, type);
            // An empty result array counts as not found and gives a null task.
            return (result.Length == 0) ? null : Task.FromResult(result.Cast<object>());
        }

        public Task<IEnumerable<T>> LoadAllAsync<T>(string path)
        {
            var task = LoadAllAsyncInternal(path, typeof(T));

            Task<IEnumerable<T>> result;
            if (task == null)
            {
                result = null;
            }
            else
                result = task.OnSuccess(r => r.Cast<T>());

            return result;
        }

        public void Dispose()
        {
        }
    }
}
