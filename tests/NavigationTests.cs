/*
 * Integration tests drive the example navigation app on an engine host. Each test resets the host,
 * opens a scene, waits for pages or dialogs to load, simulates clicks and key presses, then checks
 * the page stack, the event log, the object hierarchy and task outcomes. Open sets the log hook
 * and the navigator factory before the scene opens. It also records each page navigator the group
 * navigator creates into _navigator, so after a group change that field holds the newest one.
 * Dialog tests take a page's dialog group and use Shown to wait for its next loaded dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using TaskNavigation.Behaviours;
using TaskNavigation.Navigatables.Dialogs;
using TaskNavigation.Navigation;
using TaskStateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Example.NavigationExample;

namespace Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Filled through the Log hook set in Open; tests clear it or read its tail to check the
        /// order of navigation events.
        /// </summary>
        readonly List<string> _log = new List<string>();
        /// <summary>
        /// Overwritten each time the group navigator creates a page navigator, so after a group
        /// transition it refers to the new one.
        /// </summary>
        PageNavigatorBase _navigator;

        /// <summary>Opens the scene on a fresh engine, as the example does, logging the navigation events.</summary>
        ExampleMainScene Open(string scene, Func<PageNavigatorBase> navigator = null)
        {
            EngineHost.Reset();
            // Reflection is needed because DebugSceneName is static and non-public; it is cleared
            // before the scene opens.
            typeof(MainSceneBase).GetProperty("DebugSceneName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // With no factory given, the default example navigator is built over a fresh group
            // model.
            ExampleMainScene.CreateNavigator = navigator ?? (() => new ExampleNavigator(new ExampleGroupModel()));
            Log = _log.Add;
            RegisterAssets();
            SceneManager.OpenScene(scene);
            // The main scene only appears after frames run, so the test waits for it before
            // subscribing to its group navigator.
            Until(() => Find<ExampleMainScene>() != null);
            Find<ExampleMainScene>().GroupNavigator.PageNavigatorCreated.Subscribe(n => _navigator = (PageNavigatorBase)n);
            return Find<ExampleMainScene>();
        }

        static T Loaded<T>() where T : PageViewBase
        {
            // A page counts as loaded once its DataContext is set, not merely once the object
            // exists.
            Until(() => Find<T>()?.DataContext != null);
            return Find<T>();
        }

        [Fact]
        public void PagesNavigateByKeysWithEventsInOrderAndTheGroupEnds()
        {
            var main = Open("Main");
            var a = Loaded<APage>();
            Assert.Same(main.GetComponent<Camera>(), a.GetComponent<Canvas>().worldCamera); // A came from its prefab
            // Clearing here limits the log to the events caused by the click.
            _log.Clear();
            Click(a, "Next");
            var b = Loaded<BPage>();
            // The outgoing A logs Disposing, NavigatingTo and Destroying before B logs
            // NavigatedFrom, DataContextChanged and Loaded.
            Assert.Equal(new[] { "(click Next)", "Disposing APage", "NavigatingTo APage", "Destroying APage", "NavigatedFrom BPage", "DataContextChanged BPage", "Loaded BPage" }, _log);
            // The state stack grows to two entries, one for each page on the path.
            Assert.Equal(new[] { 1, 2 }, _navigator.StateStack);
            Assert.Same(b.transform.parent, main.transform.Find("Pages"));
            // Destroying the main scene's helper and then finding none checks that no second
            // helper was created.
            UnityEngine.Object.DestroyImmediate(main.GetComponent<WelneLio.TaskHelperBehaviour>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<WelneLio.TaskHelperBehaviour>()); // TaskHelper ran on the main scene's, making none

            // Back returns to A, and Close on that A ends the group, which the wait on
            // CurrentGroupKey detects.
            Click(b, "Back");
            Click(Loaded<APage>(), "Close");
            Until(() => main.GroupNavigator.CurrentGroupKey == null);
            // The last two log entries come from the final A leaving as the group ends.
            Assert.Equal(new[] { "Disposing APage", "NavigatingTo APage" }, _log.Skip(_log.Count - 2));
            Assert.True(a == null); // the first A was destroyed, not cached
        }

        [Fact]
        public void CacheablePageIsCachedAndRecycledInsteadOfDestroyed()
        {
            Open("Main");
            Click(Loaded<APage>(), "Next");
            var b = Loaded<BPage>();
            Click(b, "Back");
            Loaded<APage>();
            // A cached page stays alive but is deactivated and moved under the PageCache object
            // instead of being destroyed.
            Assert.False(b.gameObject.activeSelf);
            Assert.Equal("PageCache", b.transform.parent.name);
            Click(Find<APage>(), "Next");
            // Navigating to B again reuses the same instance and moves it back under Pages.
            Assert.Same(b, Loaded<BPage>());
            Assert.Equal("Pages", b.transform.parent.name);
            // Only BPage's cache events are compared: caching and cached on leaving, then recycled
            // on return.
            Assert.Equal(new[] { "BPage caching", "BPage cached", "BPage recycled" }, _log.Where(x => x.StartsWith("BPage ")));
        }

        [Fact]
        public void SecondNavigationWaitsForTheFirstWhichIsCanceled()
        {
            Open("Main");
            Loaded<APage>();
            // Neither call is awaited, so the second navigation starts while the first is still
            // running.
            var first = _navigator.NavigateAsync<BPage>("first", CancellationToken.None);
            var second = _navigator.NavigateAsync<BPage>("second", CancellationToken.None);
            // The first navigation ends canceled, and the second completes with its own data
            // context as the current page.
            Until(() => second.IsCompleted);
            Assert.True(first.IsCanceled);
            Assert.Equal("second", second.Result.DataContext);
            Assert.Same(second.Result, _navigator.CurrentPage);
        }

        class HomeNavigator : ExampleNavigator
        {
            public readonly Subject<TransitionKey> Home = new Subject<TransitionKey>();

            public HomeNavigator() : base(new ExampleGroupModel()) { }

            /// <summary>
            /// The common transition applies on every page and waits for the first key pushed on
            /// Home, so a test can navigate without clicking a page.
            /// </summary>
            protected override Transition GetCommonTransition(object dataContext, StateMachinePageNavigatorBase pageNavigator)
            {
                var t = new Transition();
                t.Add(Transition.Item(ct => Home.ToFirstTask(ct)));
                return t;
            }
        }

        [Fact]
        public void CommonTransitionWinsOverThePages()
        {
            var nav = new HomeNavigator();
            Open("Main", () => nav);
            Loaded<APage>();
            // Pushing a key for page B moves there from A without any click.
            nav.Home.OnNext(TransitionKey.To(ExampleNavigator.PageB));
            Loaded<BPage>();
            Click(Find<BPage>(), "Back");
            Loaded<APage>(); // the page's own transition still works
        }

        [Fact]
        public void GroupTransitionStartsTheNamedGroupWhichRecyclesTheLastPage()
        {
            var main = Open("Main", () => new HomeNavigator());
            var a = Loaded<APage>();
            var first = _navigator;
            ((HomeNavigator)first).Home.OnNext(new GroupTransition("example"));
            // A second Loaded APage marks the new group's first page as ready.
            Until(() => _log.Count(x => x == "Loaded APage") == 2);
            Assert.NotSame(first, _navigator);
            // The new group reuses the same A instance rather than creating another.
            Assert.Same(a, Find<APage>());
            Assert.Contains("Disposing APage next group example", _log);
            Assert.Equal("example", main.GroupNavigator.CurrentGroupKey);
        }

        [Fact]
        public void DebugStartOfAPageSceneBringsUpMainAndStartsItsGroupAtThePage()
        {
            // Opening B directly is the debug start: the main scene comes up and the example group
            // begins at B.
            var main = Open("B");
            var b = Loaded<BPage>();
            Assert.Equal("example", main.GroupNavigator.CurrentGroupKey);
            // No log entry mentions APage, so A is never shown on this path.
            Assert.DoesNotContain(_log, x => x.Contains("APage"));
            Assert.Same(main.transform, b.transform.root);
            // B ends up under the main scene's root, and the separate B scene is not left loaded.
            Assert.False(SceneManager.GetSceneByName("B").isLoaded);
        }

        static DialogBase Shown(DialogGroup group)
        {
            var shown = (DialogBase)null;
            // The subscription is made before waiting so the next loaded dialog is caught, and the
            // using ends it once found.
            using (group.DialogLoaded.Subscribe(e => shown = e.Dialog)) Until(() => shown != null);
            return shown;
        }

        [Fact]
        public void OkCancelDialogGivesTheClickedButtonsResult()
        {
            Open("Main");
            Click(Loaded<APage>(), "Next");
            var group = Loaded<BPage>().Dialogs;
            // The labels come from the array; the test expects Yes on the Positive button.
            var yes = group.ShowAsync("t", "yes?", CommonDialogMode.OkCancel, null, new[] { "No", "Yes" });
            var dialog = Shown(group);
            Assert.Equal("Yes", dialog.transform.Find("Positive/Label").GetComponent<Text>().text);
            Click(dialog, "Positive");
            Assert.True(Await(yes));
            // with a delay of 0 the result comes as the dialog starts closing, before its fade-out
            var no = group.ShowAsync<bool>(CommonDialog.CreateCommonDialogModel("t", "no?", CommonDialogMode.OkCancel, null, TextAlignment.Left), CancellationToken.None, 0);
            dialog = Shown(group);
            Click(dialog, "Negative");
            // The result is already false while the dialog object still exists; the following wait
            // sees it destroyed.
            Assert.True(no.IsCompleted && !no.Result && dialog != null);
            Until(() => dialog == null);
        }

        class UnknownViewModel
        {
            public override string ToString() => "no prefab";
        }

        [Fact]
        public void DialogWithoutPrefabFallsBackToCommonDialogClosedByBackKeyOnlyWhenAllowedAndLoaded()
        {
            Open("Main");
            Click(Loaded<APage>(), "Next");
            var group = Loaded<BPage>().Dialogs;

            // No prefab matches UnknownViewModel, so the common dialog is used, titled with the
            // type name and described by ToString.
            var task = group.ShowAsync<bool>(new UnknownViewModel());
            EngineHost.PressKey(KeyCode.Escape); // not loaded yet: ignored
            var dialog = Shown(group);
            Assert.IsType<CommonDialog>(dialog);
            Assert.Equal("UnknownViewModel", dialog.transform.Find("Title").GetComponent<Text>().text);
            Assert.Equal("no prefab", dialog.transform.Find("Description").GetComponent<Text>().text);
            EngineHost.PressKey(KeyCode.Escape);
            // Escape after loading closes the fallback dialog with false.
            Assert.False(Await(task));

            // With the can-not-close option Escape is ignored even after 30 frames, and only the
            // CloseButton ends the task.
            var fixedDialog = group.ShowAsync("t", "stays", DialogCreationOptions.PageModalWithCanNotClose);
            dialog = Shown(group);
            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30);
            Assert.False(fixedDialog.IsCompleted);
            Click(dialog, "CloseButton");
            Await(fixedDialog);
        }

        class BrokenViewModel { }

        /// <summary>
        /// A dialog without fade-in that throws after the base handler has run for its data
        /// context.
        /// </summary>
        class BrokenDialog : ResultDialogBase<string>
        {
            public override bool HasFadeIn => false;

            protected override async Task OnDataContextChangedAsync(CancellationToken ct)
            {
                await base.OnDataContextChangedAsync(ct);
                throw new InvalidOperationException("broken");
            }
        }

        [Fact]
        public void DialogWithoutFadeInWhoseDataContextFailsFailsItsShowAndIsNotLoaded()
        {
            Open("Main");
            Click(Loaded<APage>(), "Next");
            var group = Loaded<BPage>().Dialogs;
            // Registering the prefab under this path is how the group finds a dialog for
            // BrokenViewModel in this test.
            Resources.Register("Dialogs/BrokenDialog", EngineHost.CreatePrefab("BrokenDialog", root =>
            {
                root.AddComponent<RectTransform>();
                root.AddComponent<CanvasGroup>();
                root.AddComponent<BrokenDialog>();
            }));
            var loaded = false;
            group.DialogLoaded.Subscribe(_ => loaded = true);
            var task = group.ShowAsync<string>(new BrokenViewModel());
            Until(() => task.IsCompleted);
            // The exception from the data-context step faults the show task, and DialogLoaded
            // never fires.
            Assert.Equal("broken", task.Exception.InnerException.Message);
            Assert.False(loaded);
        }

        [Fact]
        public void PageCancellationClosesItsGroupsDialogs()
        {
            Open("Main");
            Click(Loaded<APage>(), "Next");
            var b = Loaded<BPage>();
            var task = b.Dialogs.ShowAsync<string>(new ColorViewModel());
            var dialog = Shown(b.Dialogs);
            // Leaving B cancels its group's dialogs: the task ends canceled and the dialog is
            // destroyed, while the main scene's dialogs stay hidden.
            Click(b, "Back");
            Until(() => task.IsCompleted && dialog == null);
            Assert.True(task.IsCanceled);
            Assert.False(Find<ExampleMainScene>().Dialogs.IsShowing);
        }
    }
}
