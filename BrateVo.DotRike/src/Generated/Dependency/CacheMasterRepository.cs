/*
 * Loads every master for one version. Cached texts are read from a storage folder named after the
 * version, and only the missing names are fetched from the server in one request. Everything is
 * then parsed, and only after that are the fetched texts written to the cache. Because parsing
 * comes before caching, text that fails to parse is never stored and is fetched again on the next
 * load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Api;
using GeneratedCommon.Serialization;
using WelneLio.Storage;

namespace GeneratedCommon.Dependency
{
    /// <summary>
    /// サーバーのマスターをバージョンごとのフォルダにキャッシュし、無いものだけ取得する
    /// </summary>
    public class CacheMasterRepository : MasterRepository
    {
        private readonly InitApi _api;
        private readonly IStorage _storage;
        private readonly ISerializerFactory _serializer;
        private readonly Func<string[], GetMastersOption> _createOption;

        public CacheMasterRepository(InitApi api, IStorage storage, ISerializerFactory serializer, Func<string[], GetMastersOption> createOption)
        {
            _api = api;
            _storage = storage;
            _serializer = serializer;
            _createOption = createOption;
        }

        public async Task LoadAllAsync(MasterVersion version)
        {
            var cache = _storage.OpenFolder(version.Version);
            var texts = new Dictionary<string, string>();
            // Each cached file is read whole as UTF-8.
            foreach (var name in MasterNames.Where(cache.Exists))
            {
                using (var reader = new StreamReader(cache.OpenRead(name), Encoding.UTF8))
                {
                    texts[name] = reader.ReadToEnd();
                }
            }

            var missing = MasterNames.Where(x => !texts.ContainsKey(x)).ToArray();
            if (missing.Length > 0)
            {
                // The option factory receives only the missing names, for example just ShopMaster
                // when the other six are cached.
                var response = await _api.GetMastersAsync(_createOption(missing), CancellationToken.None);
                foreach (var name in missing)
                {
                    // A null map or any absent name throws before anything is parsed or cached.
                    if (response.Masters == null || !response.Masters.TryGetValue(name, out var text))
                    {
                        throw new InvalidDataException("マスターが返されませんでした: " + name);
                    }
                    texts[name] = text;
                }
            }

            SetMasters(texts, _serializer);

            // 読めたものだけキャッシュする
            foreach (var name in missing)
            {
                // Written as UTF-8 without a byte order mark.
                using (var writer = new StreamWriter(cache.OpenWrite(name), new UTF8Encoding(false)))
                {
                    writer.Write(texts[name]);
                }
            }
        }
    }
}
