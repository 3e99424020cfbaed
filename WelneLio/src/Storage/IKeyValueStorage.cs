/*
 * String key-value store with key enumeration and read, write and delete operations.
 */
using System.Collections.Generic;

namespace WelneLio.Storage
{
    public interface IKeyValueStorage
    {
        IEnumerable<string> Keys { get; }
        string Read(string key);
        void Write(string key, string value);
        void Delete(string key);
    }
}
