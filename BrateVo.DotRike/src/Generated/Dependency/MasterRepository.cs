/*
 * Holds the parsed master data. SetMasters deserializes each named JSON text and indexes list
 * masters by Id. It then has characters, shops and the storehouse and dungeon settings resolve
 * their id references through this instance. All id lookups go through Get, which throws
 * KeyNotFoundException for an unknown id. LoadAsync fills a new instance from a resource provider,
 * while CacheMasterRepository fills itself from cache or server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Definitions;
using GeneratedCommon.Serialization;
using WelneLio.Resource;

namespace GeneratedCommon.Dependency
{
    /// <summary>
    /// マスターデータ。各マスターを JSON から読み込み、ID で関連付ける。
    /// </summary>
    public class MasterRepository
    {
        public const string ResourceFolder = "Masters/";

        /// <summary>
        /// Both loaders fetch exactly these names and SetMasters reads each one by the same key, so
        /// a new master must be added to this list too.
        /// </summary>
        public static readonly string[] MasterNames =
        {
            nameof(ItemMaster), nameof(CharacterMaster), nameof(ProductMaster), nameof(ShopMaster),
            nameof(StorehouseSettingMaster), nameof(DungeonSettingMaster), nameof(ShopSettingMaster),
        };

        private Dictionary<int, ItemMaster> _items;
        private Dictionary<int, CharacterMaster> _characters;
        private Dictionary<int, ProductMaster> _products;
        private Dictionary<int, ShopMaster> _shops;

        /// <summary>
        /// Reading this or calling a Get method before SetMasters runs throws
        /// NullReferenceException, because the dictionaries are still null.
        /// </summary>
        public IEnumerable<CharacterMaster> Characters => _characters.Values;
        public StorehouseSettingMaster StorehouseSettingMaster { get; private set; }
        public DungeonSettingMaster DungeonSettingMaster { get; private set; }
        public ShopSettingMaster ShopSettingMaster { get; private set; }

        public ItemMaster GetItem(int id) => Get(_items, id, nameof(ItemMaster));
        public CharacterMaster GetCharacter(int id) => Get(_characters, id, nameof(CharacterMaster));
        public ProductMaster GetProduct(int id) => Get(_products, id, nameof(ProductMaster));
        public ShopMaster GetShop(int id) => Get(_shops, id, nameof(ShopMaster));

        private static T Get<T>(Dictionary<int, T> masters, int id, string name)
        {
            if (!masters.TryGetValue(id, out var master))
            {
                // Example message: "ItemMaster 42 does not exist."
                throw new KeyNotFoundException(name + " " + id + " does not exist.");
            }
            return master;
        }

        protected void SetMasters(IDictionary<string, string> texts, ISerializerFactory serializer)
        {
            // A missing text key throws KeyNotFoundException, and ToDictionary throws
            // ArgumentException when two entries share an Id.
            _items = serializer.DeserializeFromString<ItemMaster[]>(texts[nameof(ItemMaster)]).ToDictionary(x => x.Id);
            _characters = serializer.DeserializeFromString<CharacterMaster[]>(texts[nameof(CharacterMaster)]).ToDictionary(x => x.Id);
            _products = serializer.DeserializeFromString<ProductMaster[]>(texts[nameof(ProductMaster)]).ToDictionary(x => x.Id);
            _shops = serializer.DeserializeFromString<ShopMaster[]>(texts[nameof(ShopMaster)]).ToDictionary(x => x.Id);
            StorehouseSettingMaster = serializer.DeserializeFromString<StorehouseSettingMaster>(texts[nameof(StorehouseSettingMaster)]);
            DungeonSettingMaster = serializer.DeserializeFromString<DungeonSettingMaster>(texts[nameof(DungeonSettingMaster)]);
            ShopSettingMaster = serializer.DeserializeFromString<ShopSettingMaster>(texts[nameof(ShopSettingMaster)]);

            // Linking waits until every dictionary is filled, because it calls GetItem and
            // GetProduct.
            foreach (var character in _characters.Values)
            {
                character.SetRepository(this);
            }
            foreach (var shop in _shops.Values)
            {
                shop.SetRepository(this);
            }
            // ShopSettingMaster, ItemMaster and ProductMaster hold no references, so they are not
            // linked.
            StorehouseSettingMaster.SetRepository(this);
            DungeonSettingMaster.SetRepository(this);
        }

        /// <summary>
        /// リソースプロバイダーの "Masters/{name}" から各マスターを読み込む
        /// </summary>
        public static async Task<MasterRepository> LoadAsync(IResourceProvider provider, ISerializerFactory serializer, CancellationToken ct)
        {
            var texts = new Dictionary<string, string>();
            foreach (var name in MasterNames)
            {
                ct.ThrowIfCancellationRequested();
                // A null load result becomes FileNotFoundException; cancellation is checked before
                // each name but not during a load.
                texts[name] = await provider.LoadAsync<string>(ResourceFolder + name) ?? throw new FileNotFoundException("Master not found: " + ResourceFolder + name);
            }

            // Parsing starts only after all seven texts have arrived, so a failure returns no
            // partly filled repository.
            var repository = new MasterRepository();
            repository.SetMasters(texts, serializer);
            return repository;
        }
    }
}
