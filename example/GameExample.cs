/*
 * Builds a GameModel on two FileStorage folders, loads masters either from local files or over
 * HTTP, then loads the save, applies each op from the command line and saves. A second GameModel
 * opened on the same folder is described the same way, and the exit code is 0 only when both
 * descriptions match, which checks that the save round-trips. The save folder is temporary unless
 * --save names one. The server and the temporary folder are removed in finally, even when an op
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BrateVo.DotRike.Game;
using GeneratedCommon.Api;
using GeneratedCommon.Definitions;
using GeneratedCommon.Serialization;
using MasterServer;
using WelneLio.Storage;

namespace Example
{
    /// <summary>
    /// `game [--save DIR] [--key KEY] [--server-port PORT] [--character ID] op ...`: a GameModel on files,
    /// masters from GameData/Masters (read as resources, or served by the master-server stand-in), the
    /// save loaded, the ops run, saved, reloaded into a second GameModel, and both inventories printed.
    /// </summary>
    public static class GameExample
    {
        /// <summary>
        /// AES-256 needs 32 bytes of key.
        /// </summary>
        public const string DefaultKey = "dotrike-example-save-key-32bytes";

        /// <summary>
        /// Resolved from the application's base directory, not from the working directory.
        /// </summary>
        public static string GameDataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameData");

        public static int Run(string[] args)
        {
            string save = null, key = DefaultKey;
            int? port = null;
            var character = 1;
            var ops = args.ToList();
            // Only leading options are read. i stays 0 because each option is removed together
            // with its value, and the loop stops at the first argument without "--". For "--save d
            // bread" the ops become ["bread"]; a lone trailing "--save" is left as an op, and
            // Apply rejects it as unknown.
            for (var i = 0; i + 1 < ops.Count && ops[i].StartsWith("--"); )
            {
                var value = ops[i + 1];
                switch (ops[i])
                {
                    case "--save": save = value; break;
                    case "--key": key = value; break;
                    case "--server-port": port = int.Parse(value); break;
                    case "--character": character = int.Parse(value); break;
                    default: throw new ArgumentException("unknown option " + ops[i]);
                }
                ops.RemoveRange(i, 2);
            }
            // Counts bytes, not characters, so a key with non-ASCII letters needs fewer than 32
            // characters.
            if (Encoding.UTF8.GetByteCount(key) != 32)
            {
                Console.Error.WriteLine("--key must be 32 bytes");
                return 2;
            }

            var temporary = save == null;
            // A fresh GUID name keeps separate runs from sharing a folder.
            save = save ?? Path.Combine(Path.GetTempPath(), "dotrike-" + Guid.NewGuid().ToString("N"));
            var serializer = new JsonSerializerFactory();
            // Serves the Masters folder under GameData; with no port there is no server, and Open
            // reads the files directly.
            var server = port == null ? null : new MasterDataServer(Path.Combine(GameDataFolder, "Masters"), port.Value);
            try
            {
                var game = Open(save, key, serializer, server?.BaseUrl);
                foreach (var op in ops)
                {
                    Console.WriteLine($"{op}: {Apply(game, character, op)}");
                }
                // Saved before describing, so the reload below reads exactly this state.
                game.SaveSyncResult();
                var before = Describe(game, character);
                Console.Write(before);

                // Same folder, key and serializer, so any difference comes from what was saved and
                // loaded.
                var reloaded = Open(save, key, serializer, server?.BaseUrl);
                var after = Describe(reloaded, character);
                Console.WriteLine(after == before ? "after reload: the same" : "after reload: DIFFERENT\n" + after);
                if (server != null)
                {
                    Console.WriteLine("master server requests: " + string.Join(", ", server.Requests));
                }
                // 1 means the reloaded state differs.
                return after == before ? 0 : 1;
            }
            finally
            {
                server?.Dispose();
                if (temporary && Directory.Exists(save)) Directory.Delete(save, true);
            }
        }

        /// <summary>
        /// A GameModel on the folder's files, masters loaded (from the server when a URL is given), then the save.
        /// </summary>
        public static GameModel Open(string folder, string key, ISerializerFactory serializer, Uri masterServer)
        {
            // The save and the cache go into separate subfolders of the same folder.
            var game = new GameModel(new FileStorage(Path.Combine(folder, "save")), new FileStorage(Path.Combine(folder, "cache")), serializer, key);
            if (masterServer == null)
            {
                // Blocked on here, so LoadSyncResult below runs only after the masters are loaded.
                game.LoadMastersAsync(new FileResourceProvider(GameDataFolder), serializer, CancellationToken.None).GetAwaiter().GetResult();
            }
            else
            {
                game.LoadMastersAsync(new ApiClientBase(masterServer, serializer), serializer, CancellationToken.None).GetAwaiter().GetResult();
            }
            game.LoadSyncResult();
            return game;
        }

        /// <summary>
        /// reward:MASTER:VALUE[,MASTER:VALUE...] | bread | baggage:ID[,ID...] | store:ID[,ID...] | equip:ID |
        /// sell:ID[,ID...] | sort:baggage|storehouse | headgear:MASTER|none | extend:PRODUCT
        /// </summary>
        public static string Apply(GameModel game, int character, string op)
        {
            var items = game.ItemModel;
            var colon = op.IndexOf(':');
            // "reward:5:3,6:1" splits at its first colon into name "reward" and arg "5:3,6:1"; an
            // op without a colon gets an empty arg.
            var name = colon < 0 ? op : op.Substring(0, colon);
            var arg = colon < 0 ? "" : op.Substring(colon + 1);
            // Parses arg again on each call; an empty or non-numeric entry throws FormatException.
            int[] Ids() => arg.Split(',').Select(int.Parse).ToArray();
            switch (name)
            {
                case "reward":
                    // "5:3,6:1" gives RewardItem(5, 3) and RewardItem(6, 1).
                    var rewards = arg.Split(',').Select(x => x.Split(':')).Select(x => new RewardItem(int.Parse(x[0]), int.Parse(x[1]))).ToArray();
                    // Each reward gets the masters repository before it is added to the
                    // storehouse.
                    foreach (var reward in rewards) reward.SetRepository(game.Masters);
                    items.AddStorehouseItems(rewards);
                    return "ok";
                case "bread":
                    return items.AddBread(character) ? "ok" : "refused";
                case "baggage":
                    return items.MoveToBaggage(character, Ids()) ? "ok" : "refused";
                case "store":
                    return items.MoveToStorehouse(Ids()) ? "ok" : "refused";
                case "equip":
                    // Only the first ID counts, and only an item already in the baggage can be
                    // equipped.
                    var item = items.BaggageItems.Items.FirstOrDefault(x => x.Id == Ids()[0]);
                    if (item == null) return "refused: not in the baggage";
                    items.Equip(item);
                    return "ok";
                case "sell":
                    items.SellItem(Ids());
                    return "ok";
                case "sort":
                    // Any argument other than "storehouse" sorts the baggage.
                    items.Sort(arg == "storehouse" ? ItemStorageType.Storehouse : ItemStorageType.Baggage);
                    return "ok";
                case "headgear":
                    items.EquipHeadgear(character, arg == "none" ? (int?)null : int.Parse(arg));
                    return "ok";
                case "extend":
                    // The product ID must match the storehouse extension on offer; otherwise
                    // ExtendStorehouseCapacity is not called.
                    var onSale = items.CanExtendStorehouse && items.ExtendStorehouseCapacityProductMaster.Id == int.Parse(arg);
                    if (!onSale) return "refused: not on sale";
                    items.ExtendStorehouseCapacity(int.Parse(arg));
                    return "ok";
                default:
                    throw new ArgumentException("unknown op " + op);
            }
        }

        public static string Describe(GameModel game, int character)
        {
            var items = game.ItemModel;
            // The equipped IDs are collected once, so each item line can be marked.
            var equipped = items.EquippedItemIds.Items.Select(x => x.Value).ToArray();
            // Prints "-" for an empty list, so every line has something after its colon.
            string Names(IEnumerable<string> names) => names.Any() ? string.Join(", ", names) : "-";
            // Arrows also show their count: item 4 with a Value of 20 prints as "#4", its name,
            // then "x20".
            string List(IEnumerable<Item> list) => Names(list.Select(x =>
                $"#{x.Id} {x.ItemMaster.Name}{(x.ItemMaster.Type == ItemCategoryType.ARROW ? " x" + x.Value : "")}{(equipped.Contains(x.Id) ? " (equipped)" : "")}"));
            var text = new StringBuilder();
            text.AppendLine($"gold {items.Gold.Item}, medals {items.Medal.Item}, expedition tickets {game.ExpeditionModel.ExpeditionTicket.Item}, bread {(items.CanAcquisitionBread ? "can be acquired" : "not available")}");
            text.AppendLine($"baggage {items.BaggageItems.Items.Count()}/{game.CharacterModel.GetBaggageCapacity(character)}: {List(items.BaggageItems.Items)}");
            text.AppendLine($"storehouse {items.StorehouseItems.Items.Count()}/{items.StorehouseCapacity}: {List(items.StorehouseItems.Items)}");
            text.AppendLine($"headgear worn: {items.GetEquippedHeadgear(character)?.Name ?? "none"}; owned: {Names(items.GetHeadgearItems(character).Select(x => x.Name))}");
            // Run compares this text verbatim, so any change to its order or format shows up in
            // the reload check.
            return text.ToString();
        }
    }
}
