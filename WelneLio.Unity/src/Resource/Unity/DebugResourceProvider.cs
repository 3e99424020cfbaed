/*
 * Logs a line before and after each load it passes to the wrapped provider, then defers to the
 * base class.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Resource.Unity
{
    public class DebugResourceProvider : FilterResourceProvider
    {
        public string Format { get; }

        /// <summary>
        /// Format receives the phase as {0} and the path as {1}, e.g. "BeginLoad: Path=ui/title".
        /// </summary>
        public DebugResourceProvider(IResourceProvider provider) : this(provider, "{0}: Path={1}")
        {
        }

        public DebugResourceProvider(IResourceProvider provider, string format) : base(provider)
        {
            Format = format;
        }

        protected override Task BeginLoad(string path)
        {
            Debug.Log(string.Format(Format, "BeginLoad", path));
            return base.BeginLoad(path);
        }

        protected override Task<T> EndLoad<T>(string path, T result)
        {
            Debug.Log(string.Format(Format, "EndLoad", path));
            return base.EndLoad<T>(path, result);
        }
    }
}
