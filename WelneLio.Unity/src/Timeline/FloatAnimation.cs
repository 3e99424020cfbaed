/*
 * Animates a float linearly from From to To over a Duration in milliseconds. It recomputes the
 * value from elapsed Time.time once per frame and calls back after each step, and FadeAsync
 * applies this to a CanvasGroup's alpha.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Timeline
{
    public struct Duration
    {
        public int Milliseconds { get; }

        public Duration(int milliseconds)
        {
            Milliseconds = milliseconds;
        }
    }

    /// <summary>
    /// FromからToまでDurationの間に線形に変化する値（1フレームごとに更新）
    /// </summary>
    public class FloatAnimation
    {
        public Duration Duration { get; set; }

        public float From { get; set; }

        public float To { get; set; }

        public float Value { get; private set; }

        /// <summary>
        /// ValueがToに達するまで毎フレーム更新し、更新のたびにonUpdateを呼ぶ
        /// </summary>
        public async Task StartAsync(Action onUpdate, CancellationToken ct)
        {
            var start = Time.time;
            while (true)
            {
                ct.ThrowIfCancellationRequested();
                // A zero or negative Duration jumps straight to the end. Example: with Duration
                // 500 ms and 0.25 s elapsed, 250 / 500 = 0.5, so Value is halfway; Min caps late
                // frames at 1.
                var progress = Duration.Milliseconds <= 0 ? 1f : Math.Min(1f, (Time.time - start) * 1000f / Duration.Milliseconds);
                Value = From + (To - From) * progress;
                onUpdate();
                if (progress >= 1f) return;
                await TaskHelper.DelayFrame(1);
            }
        }
    }

    public static class CanvasGroupExtensions
    {
        /// <summary>
        /// alphaを現在の値からtoまでduration秒かけて変化させる
        /// </summary>
        public static Task FadeAsync(this CanvasGroup group, float to, float duration)
        {
            // Seconds become whole milliseconds by truncation, so 0.3 s gives 300. The start alpha
            // is read at call time.
            var anim = new FloatAnimation { Duration = new Duration((int)(duration * 1000)), From = group.alpha, To = to };
            return anim.StartAsync(() => group.alpha = anim.Value, CancellationToken.None);
        }
    }
}
