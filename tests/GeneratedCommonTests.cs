/*
 * Unit tests check the shared helper library by what its public members do. They cover change
 * notification on BindableBase objects, the bindable dictionary with its item and forwarded
 * property events, observable wrappers, and a range-aware observable collection. They also cover
 * live-object and stack-trace counters, timing logs and cancellation helpers. Most tests record
 * events into local lists and compare them to exact expected sequences, so the order of
 * notifications is part of what is checked. The object counters are process-wide, so that test
 * measures counts against a snapshot taken before it acts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Example;
using GeneratedCommon.Data;
using GeneratedCommon.Diagnostics;
using GeneratedCommon.Tasks;
using Xunit;

namespace Tests
{
    public class GeneratedCommonTests
    {
        /// <summary>
        /// A minimal bindable type whose Age setter goes through SetProperty, so whether an event
        /// fires depends on the base class comparing old and new values.
        /// </summary>
        class Person : BindableBase
        {
            int _age;
            public int Age { get => _age; set => SetProperty(ref _age, value); }
        }

        [Fact]
        public void SetPropertyRaisesOnlyOnRealChangeAndDisposeDetaches()
        {
            var p = new Person();
            var names = new List<string>();
            p.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            p.Age = 5;
            // Assigning 5 a second time leaves the value unchanged, so only one event is expected.
            p.Age = 5;
            Assert.Equal(new[] { "Age" }, names);
            // After Dispose the handler is expected to be detached, so the change to 6 leaves the
            // list at its single entry.
            p.Dispose();
            p.Age = 6;
            Assert.Single(names);
        }

        [Fact]
        public void BindableDictionaryRaisesItemChangedAndForwardsHeldItemsOnly()
        {
            var d = new BindableDictionary<string, CommonExample.Score>();
            var events = new List<string>();
            var changes = new List<(object Sender, string Name)>();
            // A null value prints as empty, which is how the bulk-update markers appear as
            // "StartBulkUpdate:" in the expected sequence.
            d.ItemChanged += (t, v) => events.Add($"{t}:{v?.Value}");
            d.PropertyChanged += (s, e) => changes.Add((s, e.PropertyName));
            var a = new CommonExample.Score { Value = 1 };
            var b = new CommonExample.Score { Value = 2 };
            d.StartBulkUpdate();
            d.Add("a", a);
            d.EndBulkUpdate();
            // Replacing the value under key a reports Remove of a then Add of b, and the
            // dictionary stops forwarding a's property changes.
            d["a"] = b;
            // a is no longer held, so only b's change reaches the changes list, with b as the
            // sender.
            a.Value = 10;
            b.Value = 20;
            Assert.Equal(new[] { (b as object, "Value") }, changes);
            Assert.Same(b, d.Remove("a"));
            // Removing a key that is no longer present returns null rather than throwing.
            Assert.Null(d.Remove("a"));
            // b has already been removed, so this change must not be forwarded; the Single check
            // below confirms the list stays at one entry.
            b.Value = 30;
            d.Add("c", a);
            // Clear reports a Remove for each held item, here a with its value of 10.
            d.Clear();
            // Trace: the bulk markers surround Add:1, the replacement gives Remove:1 and Add:2,
            // removing b after its change to 20 gives Remove:20, re-adding a gives Add:10, and
            // Clear gives Remove:10.
            Assert.Equal(new[] { "StartBulkUpdate:", "Add:1", "EndBulkUpdate:", "Remove:1", "Add:2", "Remove:20", "Add:10", "Remove:10" }, events);
            Assert.Single(changes);
            Assert.Null(d.GetValueOrDefault("a"));
        }

        /// <summary>
        /// A value type with an empty SetProxy, so the dictionary stores a struct whose default is
        /// a legitimate value rather than an absent one.
        /// </summary>
        struct Counter : IPropertyChangedSource
        {
            public int Count;
            public void SetProxy(IPropertyChangedProxy proxy) { }
        }

        [Fact]
        public void GetValueOrNullTellsAbsentFromDefault()
        {
            var d = new BindableDictionary<int, Counter>();
            d.Add(1, default(Counter));
            // A stored default struct yields a non-null result whose Count is 0, while a missing
            // key yields null.
            Assert.Equal(0, d.GetValueOrNull(1)?.Count);
            Assert.Null(d.GetValueOrNull(2));
        }

        [Fact]
        public void GetItemChangedReplaysExistingValuesOnlyWhenAsked()
        {
            var d = new BindableDictionary<string, CommonExample.Score>();
            d.Add("a", new CommonExample.Score { Value = 1 });
            var replayed = new List<(ChangeType, int)>();
            var plain = new List<(ChangeType, int)>();
            var observer = Observer.Create<AddRemoveEventArgs<CommonExample.Score>>(e =>
            {
                var (type, value) = e;
                replayed.Add((type, value.Value));
            });
            // With invokeImmediately the observer first receives an Add for each value already
            // held (here 1), then live changes; the plain subscription sees only the live Add of
            // 2.
            using (d.GetItemChanged().Subscribe(observer, invokeImmediately: true))
            using (((IObservable<AddRemoveEventArgs<CommonExample.Score>>)d.GetItemChanged()).Subscribe(e => plain.Add((e.Type, e.Value.Value))))
            {
                d.Add("b", new CommonExample.Score { Value = 2 });
            }
            // Both subscriptions are disposed by now, so this Remove appears in neither list.
            d.Remove("b");
            Assert.Equal(new[] { (ChangeType.Add, 1), (ChangeType.Add, 2) }, replayed);
            Assert.Equal(new[] { (ChangeType.Add, 2) }, plain);
        }

        [Fact]
        public void BindableObservablePushesNowAndOnMatchingChangeUntilDisposed()
        {
            var p = new Person { Age = 1 };
            // The filter picks which PropertyChanged events matter, and the selector reads the
            // current value from the source.
            var observable = new BindableObservable<int>(p, (s, e) => e.PropertyName == "Age", (src, sender) => ((Person)src).Age);
            var values = new List<int>();
            // Subscribing pushes the current value 1 at once, then 2 on the matching change; the
            // change to 3 comes after disposal and is not pushed.
            var subscription = observable.Subscribe(values.Add);
            p.Age = 2;
            subscription.Dispose();
            p.Age = 3;
            Assert.Equal(new[] { 1, 2 }, values);
            // Value keeps reading the source after the subscription ends, giving 3.
            Assert.Equal(3, observable.Value);
            Assert.Throws<ArgumentNullException>(() => new BindableObservable<int>(p, null, (src, sender) => 0));
        }

        [Fact]
        public void RangeCollectionRaisesOneEventPerBulkOperation()
        {
            var c = new RangeObservableCollection<int>();
            var actions = new List<NotifyCollectionChangedAction>();
            var mirror = new List<int>(); // an index-tracking listener
            // The mirror applies each event by index, so it stays equal to the collection only if
            // every event carries correct starting indexes and item lists.
            c.CollectionChanged += (s, e) =>
            {
                actions.Add(e.Action);
                if (e.Action == NotifyCollectionChangedAction.Reset) mirror = c.ToList();
                else if (e.OldItems != null) mirror.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                else mirror.AddRange(e.NewItems.Cast<int>());
            };
            c.AddRange(new[] { 1, 2, 3, 4 });
            // Removing the non-adjacent items 2 and 4 is expected to arrive as one Reset, which
            // the mirror handles by copying the whole collection.
            c.RemoveIf(x => x % 2 == 0);
            Assert.Equal(new[] { 1, 3 }, c);
            Assert.Equal(c, mirror);
            c.Reset(new[] { 7, 8 });
            // RemoveAll raises one Remove for both items, which the mirror applies with
            // RemoveRange to end empty.
            c.RemoveAll();
            Assert.Empty(c);
            Assert.Empty(mirror);
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Remove }, actions.ToArray());
            Assert.Throws<ArgumentNullException>(() => c.AddRange(null));
        }

        class Counted
        {
            /// <summary>
            /// Each Counted instance holds one ObjectCounter, which is what adds it to the per-type
            /// live count.
            /// </summary>
            public readonly ObjectCounter Counter = new ObjectCounter();
        }

        [Fact]
        public void CountersTrackLiveInstancesAndStacks()
        {
            // The count is process-wide, so the test compares against what existed before; Sum
            // gives 0 when no entry for the type exists yet.
            var before = ObjectCounter.GetObjects().Where(x => x.Key == typeof(Counted)).Sum(x => x.Value);
            var held = new Counted();
            Assert.Equal(before + 1, ObjectCounter.GetObjects().Single(x => x.Key == typeof(Counted)).Value);
            // Keeps held reachable until here so a collection cannot lower the count before the
            // assertion.
            GC.KeepAlive(held);

            var stacks = ObjectStackTraceCounter.GetObjects().Count();
            var traced = TracedDisposable.Create(() => { });
            // The new entry is found by dropping the entries seen before Create and taking the
            // last one left, which assumes new entries follow earlier ones in GetObjects.
            var key = ObjectStackTraceCounter.GetObjects().Except(ObjectStackTraceCounter.GetObjects().Take(stacks)).Last().Key;
            // The recorded stack trace is expected to name this test method, which created the
            // disposable.
            Assert.Contains(nameof(CountersTrackLiveInstancesAndStacks), ObjectStackTraceCounter.GetStackTrace(key));
            traced.Dispose();
            Assert.DoesNotContain(ObjectStackTraceCounter.GetObjects(), x => x.Key == key);

            var log = new StopwatchLog();
            log.Log("first");
            log.Log();
            // Each Log call adds a line starting with a running number, plus the label when one is
            // given, as in (1/first) and (2).
            var lines = log.Result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("(1/first)", lines[0]);
            Assert.StartsWith("(2)", lines[1]);
            // Start returns null when its flag is false and an object when it is true.
            Assert.Null(StopwatchUtil.Start("off", false));
            Assert.NotNull(StopwatchUtil.Start("on", true));
        }

        [Fact]
        public async Task CancellationHelpersPropagateOneWay()
        {
            var source = new CancellationTokenSource();
            // Canceling the one-way source leaves the original token untouched.
            var oneWay = source.Token.ToCancellationTokenSourceOneWay();
            oneWay.Cancel();
            Assert.False(source.IsCancellationRequested);

            var other = new CancellationTokenSource();
            // The merged source is canceled when either token is, as other.Cancel shows below.
            var merged = source.Token.Merge(other.Token);
            var disposed = false;
            // Canceling other is expected to dispose the given disposable, setting disposed.
            other.Token.PropagateTo(System.Reactive.Disposables.Disposable.Create(() => disposed = true));
            // ToTask completes normally on cancellation while ToTaskWithCanceled ends canceled, as
            // the two awaits below show.
            var plain = merged.Token.ToTask();
            var canceled = merged.Token.ToTaskWithCanceled();
            var tcs = new TaskCompletionSource<int>();
            // The registration cancels the completion source's task when merged is canceled; the
            // using ends the registration after the cancel.
            using (merged.Token.Register(tcs))
            {
                other.Cancel();
            }
            Assert.True(merged.IsCancellationRequested);
            Assert.True(disposed);
            await plain;
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => canceled);
            Assert.True(tcs.Task.IsCanceled);
            // A token that can never be canceled yields the shared empty disposable instead of a
            // registration.
            Assert.Same(System.Reactive.Disposables.Disposable.Empty, CancellationToken.None.Register(tcs));
        }

        [Fact]
        public void CancelerAndSerialCancelerCancelPreviousScopes()
        {
            // Disposing the canceler cancels the token read before, and Token read afterward is
            // canceled too.
            var canceler = new CancellationTokenSource().ToCanceler();
            var token = canceler.Token;
            canceler.Dispose();
            Assert.True(token.IsCancellationRequested);
            Assert.True(canceler.IsDisposed);
            Assert.True(canceler.Token.IsCancellationRequested);

            var serial = new SerialCanceler();
            // Each Enter cancels the scope before it, so firstToken is canceled once second is
            // entered.
            var first = serial.Enter();
            var firstToken = first.Token;
            var second = serial.Enter();
            Assert.True(firstToken.IsCancellationRequested);
            // Disposing a scope that has already been superseded leaves the current one alone.
            first.Dispose();
            Assert.False(second.Token.IsCancellationRequested);
            var secondToken = second.Token;
            // Disposing the current scope cancels it, and the assertion below expects the serial
            // canceler to report IsDisposed afterward.
            second.Dispose();
            Assert.True(secondToken.IsCancellationRequested);
            Assert.True(serial.IsDisposed);

            var outer = new CancellationTokenSource();
            // A scope entered with an outer token is canceled when that token is.
            var linked = serial.Enter(outer.Token);
            outer.Cancel();
            Assert.True(linked.Token.IsCancellationRequested);
            serial.Dispose();
        }
    }
}
