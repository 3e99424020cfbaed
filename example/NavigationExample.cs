/*
 * Wires a page navigation flow and drives it as a scripted user would. The caller's part defines
 * the group model, a navigator with two page states, a main scene that registers the group and
 * logs navigator events, two pages and a choice dialog. The host's part builds their prefabs and
 * scenes in code and sets serialized fields by name. Run opens Main (or B alone), waits for the
 * group to start, walks to B, shows and answers two dialogs, goes back and waits for the group to
 * end. Every wait goes through Until and EngineHost.RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using TaskNavigation.Behaviours;
using TaskNavigation.GroupNavigation;
using TaskNavigation.Navigatables.Dialogs;
using TaskNavigation.Navigation;
using TaskStateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelneLio.Input.Unity;
using WelneLio.UI.Controls;

namespace Example
{
    /// <summary>
    /// `navigation [--debug-start]`: a main scene with one state-machine navigator over pages A (a prefab) and
    /// B (a scene, cacheable); goes A, B, back to A and closes, showing two dialogs on B. With --debug-start,
    /// B's scene is opened alone, which brings up the main scene and starts B's group at B.
    /// </summary>
    public static class NavigationExample
    {
        /// <summary>
        /// Assignable, so output can be sent somewhere other than the console.
        /// </summary>
        public static Action<string> Log = Console.WriteLine;

        // ---- the caller's part ----

        public class ExampleGroupModel
        {
            public override string ToString() => "example group";
        }

        public class ExampleNavigator : GroupModelStateMachinePageNavigatorBase<ExampleGroupModel>
        {
            public const int PageA = 1;
            public const int PageB = 2;

            public ExampleNavigator(ExampleGroupModel model) : base(model) { }

            protected override void Initialize()
            {
                // Each state ID maps to one page type; that state's task is RunAsync for the page,
                // with UntilNavigatedTo as its transition.
                AddState(PageA, ct => RunAsync<APage>(UntilNavigatedTo, ct));
                AddState(PageB, ct => RunAsync<BPage>(UntilNavigatedTo, ct));
            }

            protected static Transition UntilNavigatedTo(PageViewBase page)
            {
                var transition = new Transition();
                // The transition has a single item: the page's AwaitNavigatedTo.
                transition.Add(Transition.Item(page.AwaitNavigatedTo));
                return transition;
            }
        }

        public class ExampleMainScene : CachedPageMainSceneBase
        {
            [SerializeField]
            private GameObject _dialogLayer = null;
            private KeyHandler _backKey;

            public GameObject DialogLayer => _dialogLayer;
            public DialogManager Dialogs { get; private set; }

            /// <summary>The navigator of the group, for subclasses (tests) to replace.</summary>
            public static Func<IPageNavigatorBase> CreateNavigator = () => new ExampleNavigator(new ExampleGroupModel());

            protected override Task InitializeNavigator(PageGroupNavigator navigator)
            {
                // The condition given is always true, so every Escape press counts.
                _backKey = new KeyHandler(KeyCode.Escape, () => true);
                // Back-key releases become a stream of Null values for the DialogManager.
                Dialogs = new DialogManager(_backKey.KeyUp.Select(_ => (Null)null));
                // The factory lambda reads CreateNavigator on each call, so replacing the field
                // before the group starts changes which navigator is used.
                navigator.Add("example", typeof(ExampleGroupModel), () => CreateNavigator());
                Disposables.Add(navigator.PageNavigatorCreated.Subscribe(n =>
                {
                    Subscribe(n.Disposing, "Disposing");
                    Subscribe(n.NavigatingTo, "NavigatingTo");
                    Subscribe(n.Destroying, "Destroying");
                    Subscribe(n.NavigatedFrom, "NavigatedFrom");
                    Subscribe(n.DataContextChanged, "DataContextChanged");
                    Subscribe(n.Loaded, "Loaded");
                }));
                return Task.CompletedTask;
            }

            /// <summary>
            /// Logs each event by its name and the page type, or "-" when there is no page, plus
            /// the next group key when one is set.
            /// </summary>
            private static void Subscribe(SystemAsync.IAsyncEvent<NavigationEventArgs> e, string name)
            {
                e.Subscribe((sender, arg) =>
                {
                    Log($"{name} {arg.Page?.GetType().Name ?? "-"}" + (arg.NewGroupKey != null ? $" next group {arg.NewGroupKey}" : ""));
                    return Task.CompletedTask;
                });
            }

            /// <summary>
            /// _backKey is null until InitializeNavigator has run, so earlier frames skip the key
            /// check.
            /// </summary>
            private void Update() => _backKey?.Update();
        }

        public class APage : PageViewBase<ExampleMainScene>
        {
            [SerializeField]
            private CommonView _next = null;
            [SerializeField]
            private CommonView _close = null;

            protected override void OnDataContextChanged()
            {
                base.OnDataContextChanged();
                // These subscriptions go into DataContextDisposables, which ties them to this data
                // context rather than to the page object.
                DataContextDisposables.Add(_next.Click.Subscribe(_ => NavigateTo(TransitionKey.To(ExampleNavigator.PageB))));
                // This navigates to the navigator's Close state instead of to a page.
                DataContextDisposables.Add(_close.Click.Subscribe(_ => NavigateTo(TransitionKey.To(StateMachinePageNavigatorBase.Close))));
            }
        }

        /// <summary>
        /// Its three cache callbacks only log, so caching and recycling appear in the output.
        /// </summary>
        public class BPage : PageViewBase<ExampleMainScene>, ICacheablePage
        {
            [SerializeField]
            private CommonView _back = null;

            public DialogGroup Dialogs { get; private set; }

            /// <summary>
            /// ViewModelType and PageStateId tie B to the group model and to state PageB, which the
            /// --debug-start path needs to start the group at B.
            /// </summary>
            protected override Type ViewModelType => typeof(ExampleGroupModel);
            protected override int? PageStateId => ExampleNavigator.PageB;

            protected override void OnDataContextChanged()
            {
                base.OnDataContextChanged();
                // A new dialog group is made for each data context and tied to NavigationToken.
                Dialogs = MainScene.Dialogs.Create(MainScene.DialogLayer, gameObject, NavigationToken, 0);
                // PageBack returns to the previous page, which is A in the normal run.
                DataContextDisposables.Add(_back.Click.Subscribe(_ => NavigateTo(TransitionKey.PageBack)));
            }

            public void OnCaching() => Log("BPage caching");
            public void OnCached() => Log("BPage cached");
            public void OnRecycled() => Log("BPage recycled");
        }

        /// <summary>Shown for a ColorViewModel: the user picks one of its buttons.</summary>
        public class ColorViewModel
        {
            public string Question => "Which color?";
        }

        public class ColorDialog : ResultDialogBase<string>
        {
            [SerializeField]
            private List<CommonView> _choices = null;

            protected override void OnDataContextChanged()
            {
                base.OnDataContextChanged();
                foreach (var choice in _choices)
                {
                    // The name is read now, so each subscription closes the dialog with its own
                    // button's name, such as "blue".
                    var name = choice.name;
                    DataContextDisposables.Add(choice.Click.Subscribe(_ => Close(name)));
                }
            }
        }

        // ---- the host's part: assets, scenes, frames and the user's input ----

        public static void RegisterAssets()
        {
            // The buttons are named Next and Close because Click finds them by object name; the
            // labels are only the text shown on them.
            Resources.Register("Pages/APage", EngineHost.CreatePrefab("APage", root =>
            {
                var page = root.AddComponent<APage>();
                root.AddComponent<Canvas>();
                EngineHost.SetSerializedField(page, "_next", Button(root, "Next", "B"));
                EngineHost.SetSerializedField(page, "_close", Button(root, "Close", "close"));
            }));
            // Scene B holds only the BPage and its Back button, with no objects of the main scene.
            SceneManager.RegisterScene(1, "B", () =>
            {
                var root = new GameObject("Page");
                var page = root.AddComponent<BPage>();
                EngineHost.SetSerializedField(page, "_back", Button(root, "Back", "back"));
            });
            Resources.Register("Dialogs/CommonDialog", EngineHost.CreatePrefab("CommonDialog", root =>
            {
                var dialog = DialogRoot<CommonDialog>(root);
                EngineHost.SetSerializedField(dialog, "_titleText", Label(root, "Title"));
                EngineHost.SetSerializedField(dialog, "_descriptionText", Label(root, "Description"));
                // Run clicks "Positive" to answer the OkCancel dialog, so that name must stay.
                var buttons = new List<CommonView> { Button(root, "Negative", ""), Button(root, "Positive", ""), Button(root, "CloseButton", "") };
                foreach (var b in buttons) b.gameObject.SetActive(false);
                EngineHost.SetSerializedField(dialog, "_buttons", buttons);
            }));
            Resources.Register("Dialogs/ColorDialog", EngineHost.CreatePrefab("ColorDialog", root =>
            {
                var dialog = DialogRoot<ColorDialog>(root);
                // Button names become the result, so clicking "blue" makes ShowAsync return
                // "blue".
                EngineHost.SetSerializedField(dialog, "_choices", new List<CommonView> { Button(root, "red", "red"), Button(root, "blue", "blue") });
            }));
            SceneManager.RegisterScene(0, "Main", () =>
            {
                var main = new GameObject("Main");
                var scene = main.AddComponent<ExampleMainScene>();
                // SetSerializedField sets fields by name, so each string must match a serialized
                // field of the scene exactly.
                EngineHost.SetSerializedField(scene, "_isPreferPrefab", true);
                EngineHost.SetSerializedField(scene, "_pagePanel", Child(main, "Pages").transform);
                EngineHost.SetSerializedField(scene, "_pageCachePanel", Child(main, "PageCache").transform);
                EngineHost.SetSerializedField(scene, "_camera", main.AddComponent<Camera>());
                EngineHost.SetSerializedField(scene, "_dialogLayer", Child(main, "Dialogs"));
            });
        }

        private static T DialogRoot<T>(GameObject root) where T : Component
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            return root.AddComponent<T>();
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its local position, rotation and
            // scale as created.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static Text Label(GameObject parent, string name) => Child(parent, name).AddComponent<Text>();

        private static CommonView Button(GameObject parent, string name, string label)
        {
            var button = Child(parent, name).AddComponent<CommonView>();
            Label(button.gameObject, "Label").text = label;
            return button;
        }

        /// <summary>
        /// Gives null when no such object exists yet, which lets the Until conditions poll with it.
        /// </summary>
        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>The user clicks the named button of the object.</summary>
        public static void Click(Component owner, string button)
        {
            Log($"(click {button})");
            // transform.Find with a plain name searches only direct children, so button must name
            // a direct child of owner; a missing name throws NullReferenceException.
            EngineHost.Click(owner.transform.Find(button).gameObject);
        }

        public static void Until(Func<bool> condition) => EngineHost.RunUntil(condition, 600);

        public static T Await<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            // A faulted task rethrows here wrapped in AggregateException.
            return task.Result;
        }

        public static int Run(string[] args)
        {
            var debugStart = Array.IndexOf(args, "--debug-start") >= 0;
            EngineHost.Reset();
            RegisterAssets();

            if (debugStart)
            {
                Log("open scene B alone");
                SceneManager.OpenScene("B");
            }
            else
            {
                Log("open scene Main");
                SceneManager.OpenScene("Main");
            }
            var main = (ExampleMainScene)null;
            // Waits for both the main scene and a started group; the assignment inside the lambda
            // leaves main set for the code below. With --debug-start, the main scene appears only
            // because B was opened.
            Until(() => (main = Find<ExampleMainScene>()) != null && main.GroupNavigator.CurrentGroupKey != null);
            Log($"group {main.GroupNavigator.CurrentGroupKey} started");

            if (!debugStart)
            {
                // A is clicked only once its data context is set, because its button subscriptions
                // are made in OnDataContextChanged.
                Until(() => Find<APage>()?.DataContext != null);
                Click(Find<APage>(), "Next");
            }
            // B is reached either from A or directly through --debug-start.
            Until(() => Find<BPage>()?.DataContext != null);
            var b = Find<BPage>();

            var shown = (DialogBase)null;
            // DialogLoaded hands over each dialog as it loads; shown is how Run learns which
            // object to click.
            b.Dialogs.DialogLoaded.Subscribe(e => shown = e.Dialog);

            // Not awaited yet: the task completes only after a button is clicked, so it is started
            // first and finished later with Await.
            var ok = b.Dialogs.ShowAsync("Confirm", "Go on?", CommonDialogMode.OkCancel);
            Until(() => shown != null);
            Log($"{shown.Name} shown: {shown.transform.Find("Description").GetComponent<Text>().text}");
            Click(shown, "Positive");
            Log($"OkCancel result: {Await(ok)}");

            // Cleared, so the next Until waits for the new dialog instead of seeing the first one.
            shown = null;
            var color = b.Dialogs.ShowAsync<string>(new ColorViewModel());
            Until(() => shown != null);
            Log($"{shown.Name} shown for ColorViewModel");
            Click(shown, "blue");
            Log($"ColorDialog result: {Await(color)}");

            // In the normal run Back leads to A, which is then closed; with --debug-start there is
            // no A page to click.
            Click(b, "Back");
            if (!debugStart)
            {
                Until(() => Find<APage>()?.DataContext != null);
                Click(Find<APage>(), "Close");
            }
            // The group has ended once CurrentGroupKey is null again.
            Until(() => main.GroupNavigator.CurrentGroupKey == null);
            Log("group ended");
            return 0;
        }
    }
}
