/*
 * Downloads, in queue order, each resource that is not yet cached in storage and has a loader. The
 * constructor builds the queue once and fixes the total. PreloadAllAsync then works through the
 * same queue, removing a loader only after its load succeeds, and publishes the loaded/total
 * fraction through LoadingInfo. Failures are retried automatically up to a limit, and after that
 * the caller is asked through confirmRetryAsync. Because the queue is shared state, a run that
 * throws leaves the failed loader at its head, and a later call resumes from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon;
using GeneratedCommon.Api;
using WelneLio.Common;
using WelneLio.Inventories;
using WelneLio.Loader.Unity;
using WelneLio.Storage;

namespace WelneLio.Loader
{
    /// <summary>
    /// テーブルからアセットバンドルを取り出してダウンロードする
    /// </summary>
    public class AssetBundlePreloader
    {
        ItemHolder<Fraction<int>> _loadingInfo;

        public INotifyItemChangedItem<Fraction<int>> LoadingInfo => _loadingInfo;

        /// <summary>
        /// ロード対象となる取得元のIResourceInfoの一覧
        /// </summary>
        Queue<IResourceLoader<byte[]>> Loadings { get; }

        /// <summary>
        /// ロード終了した総数
        /// </summary>
        private int LoadedCount => MaxLoadingCount - Loadings.Count();

        /// <summary>
        /// 総数
        /// </summary>
        private int MaxLoadingCount { get; }

        public AssetBundlePreloader(IEnumerable<IResourceInfo> resourceInfos, IStorage storage)
        {
            Loadings = new Queue<IResourceLoader<byte[]>>();
            foreach (var info in resourceInfos)
            {
                // Cached resources and null loaders are skipped and do not count toward the total.
                if (info.IsCached(storage))
                    continue;

                var loader = info.GetBytesLoader(storage);
                if (loader == null) continue;
                Loadings.Enqueue(loader);
            }
            MaxLoadingCount = Loadings.Count();
            _loadingInfo = new ItemHolder<Fraction<int>>(new Fraction<int>(0, MaxLoadingCount), true);
        }

        public Task PreloadAllAsync(int autoRetryCount,Func<ConfirmRetryArg,Task<bool>> confirmRetryAsync, IProgress<float> progressUpdated = null)
        =>　PreloadAllAsync(autoRetryCount, confirmRetryAsync,CancellationToken.None, progressUpdated);

        public Task PreloadAllAsync( int autoRetryCount,Func<ConfirmRetryArg,Task<bool>> confirmRetryAsync, CancellationToken ct, IProgress<float> progressUpdated = null) => PreloadAllAsync(Loadings, autoRetryCount, confirmRetryAsync, ct, progressUpdated);

        /// <summary>
        /// loadersで指定されたリストの取得を行う
        /// </summary>
        /// <param name="loaders"></param>
        /// <param name="autoRetryCount"></param>
        /// <param name="confirmRetryAsync"></param>
        /// <param name="cancelToken"></param>
        /// <param name="progressUpdated"></param>
        private async Task PreloadAllAsync(Queue<IResourceLoader<byte[]>> loaders, int autoRetryCount, Func<ConfirmRetryArg, Task<bool>> confirmRetryAsync, CancellationToken cancelToken, IProgress<float> progressUpdated)
        {
            var errors = new List<Exception>();
            int allCount = loaders.Count;
            int index = 0;
            // Cancellation is checked only between loaders and before each attempt; a LoadAsync
            // that is already running is awaited to its end.
            while (loaders.Any() && !cancelToken.IsCancellationRequested)
            {
                // Peek rather than Dequeue keeps the loader queued until it succeeds, so
                // LoadedCount rises only on success.
                var loader = loaders.Peek();

                int retryCount = 0;
                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        GC.Collect();
                        await loader.LoadAsync();
                        loaders.Dequeue();

                        _loadingInfo.Update(new Fraction<int>(LoadedCount, MaxLoadingCount), false);
                        break;
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                        //自動リトライ回数に満たない場合は更に自動リトライする
                        if (!(errors.Count < autoRetryCount))
                        {
                            if (confirmRetryAsync != null)
                            {
                                // retryCount counts confirmations for this loader only. A true
                                // answer clears errors, which grants a fresh round of automatic
                                // retries.
                                var retry = await confirmRetryAsync(new ConfirmRetryArg(e, loader.ResourceInfo.Url, null, ++retryCount));
                                if (retry)
                                {
                                    //回数クリアしてリトライを続行
                                    errors.Clear();
                                    continue;
                                }
                            }
                            // Reached when no confirm callback is given or it answers false; the
                            // loader stays at the head of the queue.
                            throw new ResourceLoaderException(e.Message, loader.ResourceInfo.Url, e);
                        }
                    }
                }
                errors.Clear();

                ++index;
                // Progress is relative to the queue length at the start of this call, e.g. 2 done
                // of 4 reports 0.5.
                if (progressUpdated != null)
                    progressUpdated.Report((float)index / (float)allCount);
            }
            // Throws OperationCanceledException when cancellation was requested, even if the queue
            // is already empty.
            cancelToken.ThrowIfCancellationRequested();
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromMilliseconds(10000);
    }
}
