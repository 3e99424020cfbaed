/*
 * Exercises the game save and item code through GameExample and the storage classes. It covers
 * encryption round trips, encrypted file storages with a backup fallback, master data read from
 * disk or from a local MasterDataServer with caching, and item rules driven by the same text
 * commands the example applies. Each test instance gets its own temporary folder, which Dispose
 * deletes. Open rebuilds a GameModel from that folder, so a test checks persistence by comparing a
 * fresh model with the live one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrateVo.DotRike;
using BrateVo.DotRike.Game;
using BrateVo.DotRike.Game.Children;
using Example;
using GeneratedCommon.Api;
using GeneratedCommon.Definitions;
using GeneratedCommon.Dependency;
using GeneratedCommon.Serialization;
using MasterServer;
using WelneLio.Inventories;
using WelneLio.Randoms;
using WelneLio.Storage;
using Xunit;

namespace Tests
{
    public class GameTests : IDisposable
    {
        const string Key = GameExample.DefaultKey;
        /// <summary>
        /// A second key, used to show that data written under Key can't be read with it.
        /// </summary>
        const string OtherKey = "another-key-of-thirty-two-bytes!";
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own folder under
        /// the temp path.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "dotrike-test-" + Guid.NewGuid().ToString("N"));
        readonly JsonSerializerFactory _json = new JsonSerializerFactory();

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Passing null as the last argument means no master server URL; compare the test that
        /// passes server.BaseUrl.
        /// </summary>
        GameModel Open() => GameExample.Open(_dir, Key, _json, null);

        /// <summary>
        /// Each op is applied separately and the results are joined with spaces, so three
        /// successful ops give "ok ok ok".
        /// </summary>
        static string Run(GameModel game, params string[] ops) => string.Join(" ", ops.Select(x => GameExample.Apply(game, 1, x)));

        static int[] Ids(IInventory<Item> inventory) => inventory.Items.Select(x => x.Id).ToArray();

        [Fact]
        public void AesEncryptsStringsAndBytesWithTheCallersKey()
        {
            var aes = new AesCryptography(Key);
            var encrypted = aes.Encrypt("こんにちは save");
            Assert.NotEqual("こんにちは save", encrypted);
            Assert.Equal("こんにちは save", aes.Decrypt(encrypted));
            var bytes = aes.Decrypt(aes.Encrypt(new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            // Only the first three bytes are compared, and the test expects decrypting with the
            // wrong key to return data rather than throw.
            Assert.NotEqual(bytes.Take(3), new AesCryptography(OtherKey).Decrypt(aes.Encrypt(new byte[] { 1, 2, 3 })).Take(3));
        }

        [Fact]
        public void DungeonStoragesSaveReadAndDelete()
        {
            var storage = new FileStorage(_dir);
            var interruption = new DungeonInterruptionStorage(storage, _json, Key);
            interruption.Save(new DungeonInterruptionData { DungeonMasterId = 3, Floor = 7 });
            Assert.Equal(7, interruption.Read().Floor);
            // Partial JSON is accepted: fields not present keep their defaults.
            Assert.Equal(2, interruption.Deserialize("{\"Floor\":2}").Floor);
            Assert.Equal(9u, interruption.Debug_Deserialize("{\"Floor\":2,\"Seed\":9}").Seed);
            interruption.Delete();
            Assert.False(interruption.Exists());

            var replays = new DungeonReplayStorage(storage, _json, Key);
            replays.Save("a", new DungeonReplayData { Inputs = new[] { 1, 2 } });
            replays.Save("b", new DungeonReplayData { Inputs = new[] { 3 } });
            Assert.Equal(new[] { 3 }, replays.Read("b").Inputs);
            replays.DeleteAll();
            Assert.False(replays.Exists("a") || replays.Exists("b"));

            var backup = new BackupSerializer(_json, Key);
            var bytes = backup.Serialize(new Backup { SyncResult = new SyncResult { Gold = 12 } });
            Assert.Equal(12, backup.Deserialize(bytes).SyncResult.Gold);
        }

        [Fact]
        public void SaveGoesThroughTmpKeepsBakAndFallsBackToIt()
        {
            var storage = new FileStorage(_dir);
            var saves = new SyncResultStorage(storage, _json, Key);
            saves.Save(new SyncResult { Gold = 1 });
            saves.Save(new SyncResult { Gold = 2 });
            // Two saves leave the main file and a .bak beside it, and no temporary file remains.
            Assert.Equal(new[] { "syncresult.dat", "syncresult.dat.bak" }, storage.GetFiles().OrderBy(x => x));
            Assert.Equal(2, saves.Load().Gold);

            File.WriteAllText(Path.Combine(_dir, "syncresult.dat"), "broken");
            // With the main file corrupted, Load falls back to the backup, which still holds the
            // first save (Gold 1). The second Load shows the fallback repeats.
            Assert.Equal(1, saves.Load().Gold);
            Assert.Equal(1, saves.Load().Gold);
            saves.Clear();
            Assert.Null(saves.Load());
            Assert.Empty(storage.GetFiles());
        }

        [Fact]
        public void CorruptFileIsDeletedAndOtherKeyCannotRead()
        {
            var storage = new FileStorage(_dir);
            new DungeonResultStorage(storage, _json, Key).Save(new DungeonResultData { Floor = 4 });
            // The file must not contain the field name in plain text, which shows the data is
            // encrypted.
            Assert.DoesNotContain("Floor", File.ReadAllText(Path.Combine(_dir, "resulting_data.dat")));
            var other = new DungeonResultStorage(storage, _json, OtherKey);
            // Reading with the wrong key throws, and the file is gone afterwards.
            Assert.Throws<AggregateException>(() => other.Read());
            Assert.False(other.Exists());
        }

        [Fact]
        public async System.Threading.Tasks.Task GameModelLoadsMastersAndSavesReloadsAndDeletesTheSave()
        {
            var game = new GameModel(new FileStorage(Path.Combine(_dir, "save")), new FileStorage(Path.Combine(_dir, "cache")), _json, Key);
            var loaded = 0;
            game.LoadMasters.Subscribe(_ => loaded++);
            await game.LoadMastersAsync(new FileResourceProvider(GameExample.GameDataFolder), _json, CancellationToken.None);
            Assert.Equal(1, loaded);
            game.LoadSyncResult();
            Assert.Equal(GameModel.CurrentSaveDataVersion, game.Repository.Version.Item);
            game.ItemModel.AddGold(30);
            // Open reads the same save folder, so seeing 30 there means AddGold wrote the save
            // immediately.
            Assert.Equal(30, Open().ItemModel.Gold.Item);
            Assert.NotEmpty(game.GetSyncResult());

            game.ResetSyncResult(new SyncResult { Version = 1, Gold = 5, StorehouseItems = new[] { new Item(1, 2, 0) } });
            // Master 2 is expected to be the iron sword in the example game data.
            Assert.Equal("Iron sword", Open().ItemModel.StorehouseItems.Items.Single().ItemMaster.Name);
            game.DeleteSyncResult();
            Assert.Equal(0, Open().ItemModel.Gold.Item);
            game.DebugDeleteAllStorage();
            Assert.False(Directory.Exists(Path.Combine(_dir, "save")));
        }

        [Fact]
        public void OldSaveHasItsDungeonRecordsMergedAndIsSavedAgain()
        {
            new SyncResultStorage(new FileStorage(Path.Combine(_dir, "save")), _json, Key).Save(new SyncResult
            {
                Version = 0,
                DungeonRecords = new[] { new DungeonRecord(1, 3), new DungeonRecord(1, 6), new DungeonRecord(2, 1) },
            });
            var game = Open();
            // Records from an old save are merged per dungeon, keeping the highest floor: (1,3)
            // and (1,6) become 1:6, and 2:1 stays.
            Assert.Equal(new[] { "1:6", "2:1" }, game.Repository.DungeonRecords.Items.Select(x => x.DungeonMasterId + ":" + x.MaxFloor));
            Assert.True(game.ExpeditionModel.IsUnlocked);
            // A fresh Open shows the current version, so the migrated save was written back.
            Assert.Equal(GameModel.CurrentSaveDataVersion, Open().Repository.Version.Item);
        }

        [Fact]
        public void MastersComeFromTheCacheWhileTheVersionIsUnchanged()
        {
            var masters = Path.Combine(_dir, "masters");
            Directory.CreateDirectory(masters);
            foreach (var file in Directory.GetFiles(Path.Combine(GameExample.GameDataFolder, "Masters")))
                File.Copy(file, Path.Combine(masters, Path.GetFileName(file)));
            // Binding to port 0 lets the OS choose a free port, which is read and then released
            // for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new MasterDataServer(masters, port))
            {
                var game = GameExample.Open(_dir, Key, _json, server.BaseUrl);
                Assert.Equal(6, game.Masters.GetCharacter(1).BaggageCapacity);
                var first = game.MasterVersion.Version;
                GameExample.Open(_dir, Key, _json, server.BaseUrl);
                // The first Open fetches version and data; the second fetches only the version,
                // because the cached masters still match.
                Assert.Equal(new[] { "master/version", "master/data", "master/version" }, server.Requests);

                File.WriteAllText(Path.Combine(masters, "CharacterMaster.json"), "[{\"Id\":1,\"BaggageCapacity\":8,\"HeadgearItemIds\":[6]}]");
                game = GameExample.Open(_dir, Key, _json, server.BaseUrl);
                Assert.Equal(8, game.Masters.GetCharacter(1).BaggageCapacity);
                Assert.NotEqual(first, game.MasterVersion.Version);
                // A changed master file gives a new version, so the third Open fetches version and
                // data again: 3 + 2 = 5 requests.
                Assert.Equal(5, server.Requests.Count);
            }
        }

        [Fact]
        public void ItemOperationsAsTheExampleRunsThem()
        {
            var game = Open();
            Assert.Equal("ok ok ok ok ok", Run(game, "reward:1:0,3:0,4:10,90:100,91:2", "baggage:1,2,3", "equip:1", "sell:2", "sort:baggage"));
            Assert.Equal(new[] { 1, 3 }, Ids(game.ItemModel.BaggageItems));
            Assert.Equal(1, game.ItemModel.EquippedWeapon.Id);
            Assert.Equal(140, game.ItemModel.Gold.Item);
            Assert.Equal(2, game.ExpeditionModel.ExpeditionTicket.Item);
            Assert.Equal(GameExample.Describe(game, 1), GameExample.Describe(Open(), 1));
        }

        [Fact]
        public void GoldAndMedalsAreCapped()
        {
            var items = Open().ItemModel;
            items.AddGold(ItemModel.MaximumGoldValue - 1);
            items.AddGold(5);
            Assert.Equal(ItemModel.MaximumGoldValue, items.Gold.Item);
            // Adding gold must not change the medal count.
            Assert.Equal(0, items.Medal.Item); // gold raises no medals
            items.AddMedal(99998);
            items.AddMedal(5);
            // Medals cap at 99999: 99998 + 5 gives 99999.
            Assert.Equal(99999, items.Medal.Item);
            items.AddGold(-2000000000);
            // A large negative amount clamps gold to 0 instead of wrapping around.
            Assert.Equal(0, items.Gold.Item);
        }

        [Fact]
        public void BaggageAndStorehouseRefuseBeyondCapacityAndPacksSellOnce()
        {
            var game = Open();
            var items = game.ItemModel;
            Run(game, "reward:" + string.Join(",", Enumerable.Repeat("1:0", 11)));
            // The master test shows character 1 with BaggageCapacity 6, so seven items are refused
            // and six fit.
            Assert.Equal("refused", Run(game, "baggage:1,2,3,4,5,6,7"));
            Assert.Equal("ok", Run(game, "baggage:1,2,3,4,5,6"));
            Assert.True(items.IsBaggageFull(1));
            Run(game, "reward:" + string.Join(",", Enumerable.Repeat("1:0", 5)));
            Assert.Equal("refused", Run(game, "store:1"));
            // Product 201 may be bought once; it raises the storehouse capacity by 5, to 15, and
            // product 202 becomes the next offer.
            Assert.Equal("ok refused: not on sale ok", Run(game, "extend:201", "extend:201", "store:1,2"));
            Assert.Equal(15, items.StorehouseCapacity);
            items.ExtendStorehouseCapacity(201);
            Assert.Equal(15, items.StorehouseCapacity);
            Assert.Equal(202, items.ExtendStorehouseCapacityProductMaster.Id);
            items.ExtendStorehouseCapacity(202);
            Assert.False(items.CanExtendStorehouse);
            Assert.Null(items.ExtendStorehouseCapacityProductMaster);
        }

        [Fact]
        public void OneItemIsEquippedPerCategory()
        {
            var game = Open();
            Run(game, "reward:1:0,2:0,3:0,5:0", "baggage:1,2,3,4", "equip:1", "equip:3", "equip:2", "equip:4");
            // The expected [3, 2] means equipping 2 replaced 1, was listed after 3, and 4 did not
            // remain equipped.
            Assert.Equal(new[] { 3, 2 }, game.ItemModel.EquippedItemIds.Items.Select(x => x.Value));
            Assert.Equal(3, game.ItemModel.EquippedShield.Id);
            Run(game, "equip:2", "store:3");
            // Equipping 2 again takes it off, and storing 3 removes the shield from the equipped
            // list.
            Assert.Empty(game.ItemModel.EquippedItemIds.Items);
        }

        [Fact]
        public void ArrowsAreMergedIntoStacksOf99EquippedFirst()
        {
            var game = Open();
            Run(game, "reward:4:60,1:0,4:70,4:50", "baggage:1,2,3,4", "equip:4", "sort:baggage", "sort:storehouse");
            // The 60 + 70 + 50 = 180 arrows are expected to merge into two stacks: 99 in equipped
            // item 4 and 81 in item 1. Item 3 disappears.
            Assert.Equal(new[] { 4, 2, 1 }, Ids(game.ItemModel.BaggageItems));
            Assert.Equal(new[] { 99, 81 }, new[] { 4, 1 }.Select(x => game.ItemModel.BaggageItems.GetItem(x.ToIdentity()).Value));
            Run(game, "reward:4:98,4:98,4:98", "sort:storehouse");
            // Three rewards of 98 give 294 arrows, expected as stacks of 99, 99 and 96.
            Assert.Equal(new[] { 99, 99, 96 }, game.ItemModel.StorehouseItems.Items.Select(x => x.Value));
        }

        [Fact]
        public void BreadIsAcquiredOnlyOnce()
        {
            Open().SaveSyncResult();
            var game = Open();
            var changes = new List<bool>();
            game.ItemModel.CanAcquisitionBreadChanged.Subscribe(changes.Add);
            // Subscribing is expected to deliver the current value, true, exactly once.
            Assert.True(changes.Single());
            Assert.Equal("ok", Run(game, "bread"));
            Run(game, "sell:1");
            Assert.Empty(game.ItemModel.BaggageItems.Items);
            Assert.False(Open().ItemModel.CanAcquisitionBread);
            // After the single acquisition no later true may be published, even after the bread is
            // sold.
            Assert.DoesNotContain(true, changes.Skip(1));
        }

        [Fact]
        public void HeadgearsListedOnceAcquiredAndWornOnePerCharacter()
        {
            var game = Open();
            Assert.Empty(game.ItemModel.GetHeadgearItems(1));
            Run(game, "reward:7:0,6:0", "headgear:7", "headgear:6");
            Assert.Equal(new[] { "Straw hat", "Feather cap" }, game.ItemModel.GetHeadgearItems(1).Select(x => x.Name));
            Assert.Equal("Straw hat", Open().ItemModel.GetEquippedHeadgear(1).Name);
            Assert.True(game.ItemModel.TryGetCharacterMaster(7, out var character) && character.Id == 1);
            Run(game, "headgear:none");
            Assert.Null(game.ItemModel.GetEquippedHeadgear(1));
            game.Masters.GetCharacter(1).HeadgearItemIds = null; // a character without headgear
            // With the headgear list set to null on the loaded master, the lookup is expected to
            // return false rather than throw.
            Assert.False(game.ItemModel.TryGetCharacterMaster(7, out _));
        }

        [Fact]
        public void BaggageFromTheDungeonGetsNewIds()
        {
            var game = Open();
            Run(game, "reward:1:0");
            game.ItemModel.MovePlayerBaggageFromDungeonToHome(new[] { 50 }, new[] { new Item(50, 2, 0), new Item(51, 4, 9) });
            // Item 1 already exists, so the two dungeon items are renumbered 2 and 3. The id 50 in
            // the first array follows its item to 2, which the test expects as the equipped
            // weapon.
            Assert.Equal(new[] { 2, 3 }, Ids(game.ItemModel.BaggageItems));
            Assert.Equal(2, game.ItemModel.EquippedWeapon.Id);
        }

        [Fact]
        public void ShuffleSwapsEachPlaceWithAPickFromTheRest()
        {
            var random = new ScriptedRandom(3, 1, 0, 0);
            // The expected values fit a forward pass that swaps place i with place i + pick. Start
            // with [0,1,2,3]. Pick 3 at i=0 gives [3,1,2,0]. Pick 1 at i=1 gives [3,2,1,0]. The
            // last two picks of 0 change nothing.
            Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { 0, 1, 2, 3 }.InplaceShuffle(random));
            // The bound passed to Next shrinks by one each step, from the whole length 4 down to
            // 1.
            Assert.Equal(new[] { 4, 3, 2, 1 }, random.MaxValues);
        }

        class ScriptedRandom : RandomBase
        {
            /// <summary>
            /// Queue.Dequeue throws InvalidOperationException if Next is called more often than
            /// picks were given.
            /// </summary>
            readonly Queue<int> _picks;
            public readonly List<int> MaxValues = new List<int>();

            public ScriptedRandom(params int[] picks)
            {
                _picks = new Queue<int>(picks);
            }

            public override int Next(int maxValue)
            {
                MaxValues.Add(maxValue);
                return _picks.Dequeue();
            }
        }

        [Fact]
        public void GetItemByAliasedFindsTheAliasOfTheValue()
        {
            var game = Open();
            Run(game, "reward:1:0");
            Assert.Equal(1, game.Repository.AcquiredItemIds.GetItemByAliased<Id, int>(1).Value);
            // Only master 1 was rewarded, so value 2 has no alias and gives null.
            Assert.Null(game.Repository.AcquiredItemIds.GetItemByAliased<Id, int>(2));
        }
    }
}
