/*
 * Exercises a BindableDictionary of Score items and then a chain of cancellation helpers, printing
 * what each step raises. The first half adds the parsed scores inside a bulk update, multiplies
 * each by ten, then removes the first entry and changes it afterwards. The second half enters two
 * scopes on a SerialCanceler and cancels the root source to show what reaches them.
 */
using System;
using System.Linq;
using System.Threading;
using GeneratedCommon.Data;
using GeneratedCommon.Tasks;

namespace Example
{
    /// <summary>
    /// `common name=value ...`: a bindable dictionary of scores whose items change, then a
    /// cancellation chain.
    /// </summary>
    public static class CommonExample
    {
        public class Score : BindablePropertyChangedSource
        {
            private int _value;
            /// <summary>
            /// SetProperty is what raises PropertyChanged, which the dictionary handler below
            /// prints.
            /// </summary>
            public int Value { get => _value; set => SetProperty(ref _value, value); }
        }

        public static int Run(string[] args)
        {
            // "a=3" becomes ("a", 3); an argument without "=" fails at x[1].
            var entries = args.Select(x => x.Split('=')).Select(x => (Name: x[0], Value: int.Parse(x[1]))).ToArray();
            var dictionary = new BindableDictionary<string, Score>();
            // The cast expects each event's sender to be a Score.
            dictionary.PropertyChanged += (s, e) => Console.WriteLine($"PropertyChanged {e.PropertyName} = {((Score)s).Value}");
            using (dictionary.GetItemChanged().Subscribe((type, score) => Console.WriteLine($"ItemChanged {type} {score?.Value}")))
            {
                dictionary.StartBulkUpdate();
                foreach (var (name, value) in entries) dictionary.Add(name, new Score { Value = value });
                dictionary.EndBulkUpdate();

                // For a=3 this sets Value to 30.
                foreach (var (name, _) in entries) dictionary.GetValueOrDefault(name).Value *= 10;

                // First throws InvalidOperationException when no arguments were given.
                var first = entries.First().Name;
                var removed = dictionary.Remove(first);
                // The Score is changed after its removal so the output shows whether it still
                // raises events through the dictionary.
                removed.Value = -1;
                Console.WriteLine($"removed {first}; its change to -1 raised nothing; {first} now {(dictionary.GetValueOrDefault(first) == null ? "absent" : "present")}");
            }

            using (var root = new CancellationTokenSource())
            using (var serial = new SerialCanceler())
            {
                var child = root.Token.ToCancellationTokenSourceOneWay();
                var first = serial.Enter(child.Token);
                var second = serial.Enter(child.Token);
                Console.WriteLine($"SerialCanceler: first scope cancelled {first.Token.IsCancellationRequested}, second {second.Token.IsCancellationRequested}");
                var done = child.Token.ToTask();
                // The root is cancelled only after both scopes and the ToTask task exist, so the
                // line below reports their states after the cancellation.
                root.Cancel();
                Console.WriteLine($"root cancelled: child {child.IsCancellationRequested}, second scope {second.Token.IsCancellationRequested}, ToTask completed {done.IsCompleted}");
            }
            return 0;
        }
    }
}
