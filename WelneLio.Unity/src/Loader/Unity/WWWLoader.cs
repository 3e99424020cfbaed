/*
 * Downloads a URL's bytes with Unity's WWW, driving the request as a coroutine and failing when
 * the download stalls or the status is not 200.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using GeneratedCommon;
using GeneratedCommon.Api;
using WelneLio.Resource;
using WelneLio.Storage;
using UnityEngine;

namespace WelneLio.Loader.Unity
{
    public class WWWLoader : ResourceLoader<byte[]>
    {
        public TimeSpan Timeout { get; set; }

        public float DownloadProgress { get; private set; }

        public WWWLoader(IResourceInfo info)
            : base(info)
        {
        }

        const int RetryMax = 5;
        public override async Task<byte[]> LoadAsync()
        {
            var retryCount = 0;
            byte[] bytes = null;
            // Loops while the body is null or empty, for at most 5 requests; exceptions from
            // LoadRoutine are not caught here.
            while ((bytes == null || bytes.Length == 0) && retryCount < RetryMax)
            {
                var separator = ResourceInfo.Url.Contains("?") ? '&' : '?';
                var www = new WWW(ResourceInfo.Url + separator + $"time={DateTime.Now.Ticks}");
                await TaskHelper.StartCoroutine(LoadRoutine(www));
                bytes = www.bytes;
                ++retryCount;
            }
            return bytes;
        }

        IEnumerator LoadRoutine(WWW www)
        {
            // Ticks are 100-nanosecond units, so TimeSpan(Ticks) gives the current wall-clock
            // time.
            var lastTime = new TimeSpan(DateTime.Now.Ticks);

            while (!www.isDone)
            {
                yield return null;

                // The stall timer restarts whenever progress moves or reaches 1. A Timeout of zero
                // turns the check off.
                if (www.progress < 1f && DownloadProgress == www.progress)
                {
                    var elapsedTime = new TimeSpan(DateTime.Now.Ticks) - lastTime;
                    if (Timeout != TimeSpan.Zero && elapsedTime > Timeout)
                    {
                        throw new TimeoutException();
                    }
                }
                else
                {
                    lastTime = new TimeSpan(DateTime.Now.Ticks);
                }
                DownloadProgress = www.progress;
            }

            var status = string.Empty;
            // A missing STATUS header is treated as having no network, and any status line without
            // "200" as an unexpected error.
            if (www.responseHeaders.TryGetValue("STATUS", out status))
            {
                if (!status.Contains("200"))
                {
                    throw new HttpClientException("想定外の通信エラー status: " + status, www.url, HttpClientExceptionType.UnknownErrorStatus, new Exception(www.error), false);
                }
            }
            else
            {
                //電波届いてない
                throw new HttpClientException("電波が届かない環境にいます。電波状況を確認してください。", www.url, HttpClientExceptionType.NoNetWork, new Exception(www.error),true);
            }
        }
    }
}
