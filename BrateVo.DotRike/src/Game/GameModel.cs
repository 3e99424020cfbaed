/*
 * Central game state holding the storage roots, the loaded master data, the sync repository
 * restored from disk, and the child models. The constructor opens a Game folder, creates the sync
 * storage and an empty repository, then attaches every child model. Masters come from one of two
 * LoadMastersAsync overloads, and LoadMasters signals each finished load. LoadSyncResult and
 * ResetSyncResult link sync data to whatever Masters holds at that moment, so masters loaded
 * beforehand are the ones used.
 */
using System.Threading;
using System.Threading.Tasks;

using GeneratedCommon.Api;
using GeneratedCommon.Dependency;
using GeneratedCommon.Serialization;
using GeneratedCommon.Tasks;

using WelneLio.Resource;
using WelneLio.Storage;

using BrateVo.DotRike.Game.Children;



using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace BrateVo.DotRike.Game
{
    public class GameModel
    {
        /// <summary>
        /// 現在セーブ対象のデータバージョン
        /// </summary>
        internal const int CurrentSaveDataVersion = 1;

        internal IStorage Storage { get; }
        internal IStorage GameStorage { get; }
        /// <summary>
        /// Separate store for disposable data. Master caches live in its Masters folder, and
        /// ClearCache wipes the whole store.
        /// </summary>
        internal IStorage CacheStorage { get; }
        internal string AesKey { get; private set; }

        public MasterRepository Masters { get; private set; }


        public MasterVersion MasterVersion { get; private set; }
        public ISerializerFactory Serializer { get; private set; }

        /// <summary>
        /// Emits once per completed master load. A subject replays nothing, so late subscribers
        /// miss earlier loads.
        /// </summary>
        Subject<Null> _loadMasters = new Subject<Null>();

        public GameModel(IStorage rootStorage, IStorage cacheStorage, ISerializerFactory serializer, string aesKey)
        {
            AesKey = aesKey;
            Storage = rootStorage;
            Serializer = serializer;
            GameStorage = Storage.OpenFolder("Game");
            CacheStorage = cacheStorage;

            // Sync data is kept in the root storage rather than the Game folder, encrypted with
            // the same key as the other save files.
            SyncResultStorage = new SyncResultStorage(Storage, serializer, aesKey);

            Repository = new SyncRepository();


            CreateChildren();
        }

        public SyncRepository Repository { get; private set; }
        SyncResultStorage SyncResultStorage { get; set; }
        public void LoadSyncResult()
        {
            // Null when no sync file exists, in which case the empty repository only gets the
            // current version.
            var sync = SyncResultStorage.Load();
            if (sync != null)
            {
                sync.SetRepository(Masters);
                RepositoryReset(sync);
            }
            else
            {
                Repository.SetVersion(CurrentSaveDataVersion);
            }
        }

        private void RepositoryReset(SyncResult sync)
        {
            // The repository takes the data, expedition unlocks are recomputed, and then dungeon
            // records are updated. The file is rewritten only when that update reports a change.
            Repository.Reset(sync);

            ExpeditionModel.UpdateUnlockState();

            // データの更新があったら、無条件で書き出し
            if (DungeonModel.UpdateDungeonRecords(Repository, CurrentSaveDataVersion))
            {
                SaveSyncResult();
            }
        }

        public void SaveSyncResult()
        {
            // Writes a snapshot of the current repository through the sync storage.
            SyncResultStorage.Save(Repository.ToSyncResult());
        }

        /// <summary>
        /// The incoming data is stored before it is linked and applied, so it is on disk even if
        /// the reset afterwards throws.
        /// </summary>
        internal void ResetSyncResult(SyncResult sync)
        {
            // 保存
            SyncResultStorage.Save(sync);
            // マスター復帰
            sync.SetRepository(Masters);
            // お引越し的な作業
            RepositoryReset(sync);
        }

        /// <summary>
        /// Returns the encoded bytes of the current repository without writing a file.
        /// </summary>
        internal byte[] GetSyncResult()
        {
            return SyncResultStorage.Serialize(Repository.ToSyncResult());
        }


        public void DeleteSyncResult()
        {
            SyncResultStorage.Clear();
        }

        //クラッシュした時は全部消す運用
        public void DebugDeleteAllStorage()
        {
            // Deletes the root storage and the cache storage.
            Storage.Delete();
            CacheStorage.Delete();
        }



        /// <summary>
        /// マスター更新通知用
        /// </summary>
        public IObservable<Null> LoadMasters { get { return _loadMasters; } }

        /// <summary>
        /// Asks the server for the master version, then builds a cache-backed repository in the
        /// cache's Masters folder and loads that version. Masters and MasterVersion are set before
        /// the load finishes, so they may point at a repository that is still filling. The
        /// notification is chained after the load task.
        /// </summary>
        public Task LoadMastersAsync(ApiClientBase apiClient, ISerializerFactory serializer, CancellationToken ct)
        {
            var init = new InitApi(apiClient);
            var storage = CacheStorage.OpenFolder("Masters");

            return init.GetMasterVersionAsync(ct)
                .OnSuccessWithTask(res =>
                {
                    var repository = new CacheMasterRepository(init, storage, serializer, x => new GetMastersOption(x));
                    Masters = repository;
                    MasterVersion = res.MasterVersion;
                    return repository.LoadAllAsync(res.MasterVersion);
                })
                .OnSuccess(() => _loadMasters.OnNext(null));
        }

        /// <summary>
        /// Loads masters from a resource provider. Masters is set only in the continuation, and
        /// MasterVersion stays unchanged on this path.
        /// </summary>
        public Task LoadMastersAsync(IResourceProvider provider, ISerializerFactory serializer, CancellationToken ct)
        {
            return MasterRepository.LoadAsync(provider, serializer, ct)
                .OnSuccess(x =>
                {
                    Masters = x;
                    _loadMasters.OnNext(null);
                });
        }

        public void ClearCache()
        {
            CacheStorage.Delete();
        }


        #region Children







        public ItemGuideModel ItemGuide { get; private set; }

        public DungeonModel DungeonModel { get; private set; }
        public ExpeditionModel ExpeditionModel { get; private set; }
        public ItemModel ItemModel { get; private set; }
        public CharacterModel CharacterModel { get; private set; }
        public OptionModel OptionModel { get; private set; }
        public ProductModel ProductModel { get; private set; }
        public ReadDramaModel ReadDramaModel { get; private set; }
        public ReadTipsModel ReadTipsModel { get; private set; }
        public ShopModel ShopModel { get; private set; }
        public GalleryModel GalleryModel { get; private set; }
        public HomeModel HomeModel { get; private set; }

        public BackupModel BackupModel { get; private set; }

        private void CreateChildren()
        {
            // Each property is assigned inside the argument list, so all of them are set before
            // Initialize runs on any child. A child's Initialize can therefore read its siblings
            // through the parent.
            _children = ChildModelBase.Initialize(
                this,

                ItemGuide = new ItemGuideModel(),
                DungeonModel = new DungeonModel(),
                ExpeditionModel = new ExpeditionModel(),
                ItemModel = new ItemModel(),
                CharacterModel = new CharacterModel(),
                OptionModel = new OptionModel(),
                ProductModel = new ProductModel(),
                ReadDramaModel = new ReadDramaModel(),
                ReadTipsModel = new ReadTipsModel(),
                ShopModel = new ShopModel(),
                GalleryModel = new GalleryModel(),

                HomeModel = new HomeModel(),

                BackupModel = new BackupModel());


        }
        /// <summary>
        /// Array of every child, as returned by ChildModelBase.Initialize.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ChildModelBase> _children;
        #endregion
    }
}
