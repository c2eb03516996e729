namespace Host
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using Assets.AssetLib;
    using Assets.game;
    using Assets.game.Components;
    using Assets.game.Components.BatchController;
    using Assets.game.config;
    using Assets.game.stateManager.display;
    using Assets.game.views;
    using Assets.game.views.Builder;
    using Assets.game.views.Dialogs;
    using Assets.game.views.Field;
    using Assets.Jabber;
    using Assets.preloader;

    using GameAnalyticsSDK;

    using GameServer;

    using UnityEngine;

    /// <summary>
    /// The engine's part of the game: builds the scene's objects, starts the game-server stand-in and
    /// runs the frame loop until the first screen is up; then takes typed input from standard input
    /// (Type), the touch screen's stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One minute at 60 frames a second.
        /// </summary>
        public const int FrameLimit = 3600;

        public static int Main(string[] args)
        {
            string exception = null;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception && exception == null)
                {
                    exception = condition + " (" + (stackTrace ?? string.Empty).Trim().Split('\n')[0].Trim() + ")";
                }
            };

            using (var server = new GameServerStandIn())
            {
                server.Log = message => Console.WriteLine("game server: " + message);
                server.Start();
                Console.WriteLine("game server stand-in on " + server.Url);
                PointAt(server);

                EngineLoop.SceneBuilder = level => BuildScene();
                var screen = StartGame(Console.Out, () => exception != null);
                if (exception != null)
                {
                    Console.WriteLine("stopped: the game threw an exception: " + exception);
                    return 1;
                }

                if (screen == null)
                {
                    Console.WriteLine(ConnectionLost()
                        ? "stopped: the game lost its connection to the server"
                        : "stopped: no screen came up within " + FrameLimit + " frames");
                    return 2;
                }

                Console.WriteLine("first screen up: " + screen.Id + " (" + screen.GetType().Name + ")");
                if (args.Contains("virtual-player"))
                {
                    HoldVirtualPlayer(screen, Console.Out);
                }

                string line;
                while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null && Type(line, Console.Out))
                {
                    if (exception != null)
                    {
                        Console.WriteLine("stopped: the game threw an exception: " + exception);
                        return 1;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Builds the scene and runs frames until the first screen is up (or failed holds, the game
        /// quits or loses its connection), printing each new stage; returns the screen, or null.
        /// </summary>
        public static UiScreenView StartGame(TextWriter output, Func<bool> failed)
        {
            BuildScene();
            string stage = null;
            RunFrames(() =>
            {
                string now = Stage();
                if (now != stage)
                {
                    stage = now;
                    output.WriteLine(stage);
                }

                return failed() || EngineLoop.QuitRequested || ConnectionLost() || FirstScreen() != null;
            }, FrameLimit);
            return failed() ? null : FirstScreen();
        }

        /// <summary>
        /// The virtual player's dialog (src/AssetLib/VPlayer), which nothing in the game opens: a developer's
        /// scene holds it beside the game's. Opened on the screen's StateManager once the first screen is up.
        /// </summary>
        public static void HoldVirtualPlayer(UiScreenView screen, TextWriter output)
        {
            var stateManager = (Assets.game.stateManager.StateManager)typeof(UiView)
                .GetProperty("StateManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            stateManager.Display.ShowDialog("UIVirtualPlayer");
            Settle();
            output.WriteLine(Stage());
        }

        /// <summary>
        /// Points the code's server addresses (IosConfig's settings) at the stand-in.
        /// </summary>
        public static void PointAt(GameServerStandIn server)
        {
            IosConfig.StaticServerUrl = server.Url;
            IosConfig.StaticAssetbundleBaseUrl = server.ReferencesUrl;
            IosConfig.StaticBattleLoginUrl = server.LoginUrl;
            IosConfig.StaticRepositoryUrl = server.Url + "/bundles/";
            IosConfig.StaticResourcesImageUrl = server.Url + "/images/";
        }

        /// <summary>
        /// Runs frames at the engine's pace (60 a second) until done holds or maxFrames have run.
        /// </summary>
        public static bool RunFrames(Func<bool> done, int maxFrames)
        {
            return EngineLoop.RunUntil(() =>
            {
                if (done())
                {
                    return true;
                }

                Thread.Sleep(1000 / 60);
                return false;
            }, maxFrames);
        }

        /// <summary>
        /// The screen that is open, once it has finished initialising (it hides the loader then), or
        /// null.
        /// </summary>
        public static UiScreenView FirstScreen()
        {
            var screen = UnityEngine.Object.FindObjectOfType<UiScreenView>();
            var loader = GameObject.Find("BundlesLoader");
            return screen != null && loader != null && !loader.GetComponent<BundlesLoader>().IsShow ? screen : null;
        }

        /// <summary>
        /// The code's connection-lost dialog (NetworkChecker.ShowErrorConnection) is up.
        /// </summary>
        public static bool ConnectionLost()
        {
            return UnityEngine.Object.FindObjectOfType<UiConnectionLostView>() != null;
        }

        static string Stage()
        {
            if (ConnectionLost())
            {
                return "connection lost: the game shows its connection-error dialog";
            }

            string stage;
            var screen = UnityEngine.Object.FindObjectOfType<UiScreenView>();
            var loader = GameObject.Find("BundlesLoader");
            if (screen != null)
            {
                stage = "screen " + screen.Id + (FirstScreen() != null ? " initialised" : " opening");
            }
            else
            {
                stage = loader == null ? "no loader" : "loading " + (int)(loader.GetComponent<BundlesLoader>().CurrentProgress * 100) + "%";
            }

            // The shown dialogs: the chat's dialog stays in the scene while hidden.
            foreach (var dialog in UnityEngine.Object.FindObjectsOfType<UiDialogController>().Where(d => d.IsShow))
            {
                stage += ", dialog " + dialog.Id;
            }

            return stage;
        }

        /// <summary>
        /// Frames run after a line until the game settles: ten seconds.
        /// </summary>
        public const int SettleLimit = 600;

        /// <summary>
        /// One typed line (README gives the forms): does what it says, runs frames until the game
        /// settles and prints the stage. False when the line is "quit".
        /// </summary>
        public static bool Type(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }

            string command = words[0];
            if (command == "quit")
            {
                return false;
            }

            if (command == "look")
            {
                Settle();
                output.WriteLine(Stage());
                Look(output);
                return true;
            }

            float seconds, dx = 0, dy = 0;
            if (command == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                RunFrames(() => false, (int)(seconds * 60));
            }
            else if ((command == "tap" && words.Length == 2) || (command == "type" && words.Length == 3)
                || (command == "drag" && words.Length == 3 && words[2].Split(' ').Length == 2
                    && float.TryParse(words[2].Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
                    && float.TryParse(words[2].Split(' ')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dy)))
            {
                Vector3 point;
                var found = Find(words[1], out point);
                if (found == null)
                {
                    output.WriteLine(words[1] + " is not on the screen");
                    return true;
                }

                var target = command == "type" ? found : TapTarget(found, point);
                if (target == null)
                {
                    output.WriteLine(words[1] + " is switched off (its colliders are off): the touch reaches nothing");
                }
                else if (command == "tap")
                {
                    Tap(target, point);
                }
                else if (command == "drag")
                {
                    Drag(target, point, new Vector3(dx, dy, 0));
                }
                else if (!Enter(found, words[2]))
                {
                    output.WriteLine("no text field or list item \"" + words[2] + "\" on " + words[1]);
                    return true;
                }
            }
            else
            {
                output.WriteLine("not understood: " + line.Trim() + " (tap <object>, drag <object> <dx> <dy>, type <object> <text>, wait <seconds>, look, quit)");
                return true;
            }

            Settle();
            output.WriteLine(Stage());
            return true;
        }

        /// <summary>
        /// The active object that a typed name gives: its name or the end of its path ("parent/child"),
        /// "#n" for the nth match, or "cell:n" for what stands on cell n of the open match-3 field or
        /// city grid. point: its screen point, through the camera that shows it.
        /// </summary>
        public static GameObject Find(string name, out Vector3 point)
        {
            GameObject found = null;
            int cell;
            if (name.StartsWith("cell:", StringComparison.Ordinal) && int.TryParse(name.Substring(5), out cell))
            {
                var field = UnityEngine.Object.FindObjectOfType<FieldView>();
                var builder = UnityEngine.Object.FindObjectOfType<UiBuilderView>();
                Transform grid = null;
                if (field != null && field.Model != null && cell >= 0 && cell < field.Cells.Count)
                {
                    var element = field.Model[cell].Element;
                    found = element != null && field.Elements.ContainsKey(element) && field.Elements[element] != null
                        ? field.Elements[element].gameObject
                        : field.Cells[cell].gameObject;
                    grid = field.CellsRoot.transform;
                }
                else if (builder != null && cell >= 0 && cell < builder.Cells.Count)
                {
                    var building = builder.Buildings == null ? null : builder.Buildings.FirstOrDefault(b => b.Key.Cells != null && b.Key.Cells.Contains(cell)).Value;
                    found = building != null ? (building.DragObject != null ? building.DragObject.gameObject : building.gameObject) : builder.Cells[cell].gameObject;
                    grid = builder.Grid.transform;
                }

                var camera = GameCamera();
                point = grid == null || camera == null ? Vector3.zero : camera.WorldToScreenPoint(grid.TransformPoint(ElementView.TransformIndexToPosition(cell)));
                return found;
            }

            string[] parts = name.Split('#');
            int nth;
            if (parts.Length != 2 || !int.TryParse(parts[1], out nth))
            {
                nth = 1;
            }

            found = Shown().Where(go => PathEndsWith(go, parts[0])).Skip(nth - 1).FirstOrDefault();
            point = found == null ? Vector3.zero : CameraOf(found).WorldToScreenPoint(found.transform.position);
            return found;
        }

        static Camera GameCamera()
        {
            var go = GameObject.FindWithTag("GameCamera");
            return go == null ? null : go.GetComponent<Camera>();
        }

        // The game camera shows the match-3 field, the city grid and what it is dragged over (the map);
        // the UI camera shows the rest.
        static Camera CameraOf(GameObject go)
        {
            var camera = GameCamera();
            var bounds = camera == null ? null : camera.GetComponent<UIDraggableCamera>().rootForBounds;
            bool game = go.GetComponentInParent<FieldView>() != null || go.GetComponentInParent<UiBuilderView>() != null
                || Under(go.transform, bounds);
            return game && camera != null ? camera : GameObject.FindWithTag("UIMainCamera").GetComponent<Camera>();
        }

        static bool Under(Transform t, Transform root)
        {
            for (; root != null && t != null; t = t.parent)
            {
                if (t == root)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A touch and release of what the touch reaches (TapTarget), as NGUI's UICamera sends them:
        /// OnPress(true), a frame, OnPress(false) and OnClick.
        /// </summary>
        static void Tap(GameObject target, Vector3 point)
        {
            Press(target, point);
            RunFrames(() => false, 1);
            Release(target, point, true);
        }

        /// <summary>
        /// A press with mouse button 0 held, a move by delta screen pixels over ten frames (OnDragStart,
        /// then OnDrag with each step, the mouse following), and the release (OnDragEnd, OnPress(false),
        /// OnDrop on what is under the pointer).
        /// </summary>
        static void Drag(GameObject target, Vector3 point, Vector3 delta)
        {
            const int Steps = 10;
            Press(target, point);
            RunFrames(() => false, 1);
            for (int step = 1; step <= Steps; step++)
            {
                Vector3 next = point + delta * step / Steps;
                Vector2 move = next - point - delta * (step - 1) / Steps;
                Input.SetMouse(next, 0);
                UICamera.lastTouchPosition = next;
                UICamera.currentTouch.totalDelta += move;
                if (step == 1)
                {
                    Send(target, "OnDragStart", null);
                }

                Send(target, "OnDrag", move);
                RunFrames(() => false, 1);
            }

            Release(target, point + delta, false);
        }

        static void Press(GameObject target, Vector3 point)
        {
            Input.SetMouse(point, 0);
            UICamera.currentTouch.pressed = target;
            UICamera.currentTouch.totalDelta = Vector2.zero;
            UICamera.hoveredObject = target;
            UICamera.lastTouchPosition = point;
            UICamera.lastHit = new RaycastHit { point = target.transform.position, collider = target.GetComponent<Collider>() };
            Send(target, "OnPress", true);
        }

        static void Release(GameObject target, Vector3 point, bool click)
        {
            Input.SetMouse(point);
            UICamera.lastTouchPosition = point;
            if (!click)
            {
                Send(target, "OnDragEnd", null);
            }

            Send(target, "OnPress", false);
            if (click)
            {
                Send(target, "OnClick", null);
            }
            else
            {
                Send(HitBeside(target, point) ?? target, "OnDrop", target);
            }

            UICamera.currentTouch.pressed = null;
        }

        static void Send(GameObject target, string message, object value)
        {
            if (target != null && target.activeInHierarchy)
            {
                target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        // The point is inside an enabled box collider of the object, on the screen.
        static bool Hit(GameObject go, Vector3 point)
        {
            var box = go.GetComponent<BoxCollider>();
            if (box == null || !box.enabled)
            {
                return false;
            }

            var camera = CameraOf(go);
            Vector3 a = camera.WorldToScreenPoint(go.transform.TransformPoint(box.center - box.size / 2));
            Vector3 b = camera.WorldToScreenPoint(go.transform.TransformPoint(box.center + box.size / 2));
            return point.x >= Mathf.Min(a.x, b.x) && point.x <= Mathf.Max(a.x, b.x) && point.y >= Mathf.Min(a.y, b.y) && point.y <= Mathf.Max(a.y, b.y);
        }

        /// <summary>
        /// The text entered in the UIInput on the object (or under it) as a keyboard enters it, a
        /// character at a time; a closing "\n" is the return key, which submits it. On a UIPopupList
        /// instead, the item of that text chosen from the opened list.
        /// </summary>
        static bool Enter(GameObject found, string text)
        {
            var input = found.GetComponentInChildren<UIInput>();
            var popup = found.GetComponentInChildren<UIPopupList>();
            if (input == null)
            {
                bool listed = popup != null && popup.items.Contains(text);
                if (listed)
                {
                    popup.value = text;
                }

                return listed;
            }

            bool submit = text.EndsWith("\\n", StringComparison.Ordinal);
            text = submit ? text.Substring(0, text.Length - 2) : text;
            input.value = string.Empty;
            foreach (char c in text)
            {
                input.value += c;
            }

            if (submit)
            {
                EventDelegate.Execute(input.onSubmit);
            }

            return true;
        }

        /// <summary>
        /// Runs frames until the game has settled for ten frames in a row (nothing loading, no loader
        /// shown, no one-way tween or animation running), or SettleLimit frames.
        /// </summary>
        static void Settle()
        {
            int quiet = 0;
            RunFrames(() => (quiet = Settled() ? quiet + 1 : 0) >= 10, SettleLimit);
        }

        static bool Settled()
        {
            var loader = GameObject.Find("BundlesLoader");
            return !EngineLoop.Loading
                && (loader == null || !loader.GetComponent<BundlesLoader>().IsShow)
                && !UnityEngine.Object.FindObjectsOfType<UITweener>().Any(t => t.enabled && t.style == UITweener.Style.Once)
                && !UnityEngine.Object.FindObjectsOfType<Animation>().Any(a => a.isPlaying);
        }

        /// <summary>
        /// Prints each active object that takes a tap: the name that Find takes for it, its labels'
        /// text, and "(off)" when its colliders are all switched off.
        /// </summary>
        static void Look(TextWriter output)
        {
            foreach (var go in Shown().Where(TakesTaps).ToList())
            {
                string name = Path(go);
                var labels = Labels(go).Select(l => "\"" + l.text.Replace("\n", " ") + "\"");
                output.WriteLine("  " + string.Join(" ", new[] { name }.Concat(labels))
                    + (SwitchedOff(go) ? " (off)" : string.Empty));
            }
        }

        // The shortest end of the object's path that Find gives it by, with "#n" when no end is unique.
        static string Path(GameObject go)
        {
            var shown = Shown().ToList();
            string path = go.name;
            for (var parent = go.transform.parent; ; parent = parent.parent)
            {
                string end = path;
                var matches = shown.Where(other => PathEndsWith(other, end)).ToList();
                if (matches.Count == 1)
                {
                    return path;
                }

                if (parent == null)
                {
                    matches = shown.Where(other => PathEndsWith(other, go.name)).ToList();
                    return go.name + "#" + (matches.IndexOf(go) + 1);
                }

                path = parent.name + "/" + path;
            }
        }

        static bool PathEndsWith(GameObject go, string path)
        {
            var t = go.transform;
            string[] names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != names[i])
                {
                    return false;
                }
            }

            return true;
        }

        // The active objects, each root followed by its children, depth first.
        static IEnumerable<GameObject> Shown()
        {
            var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
            var stack = new Stack<Transform>(Enumerable.Reverse(roots));
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--)
                {
                    stack.Push(t.GetChild(i));
                }
            }
        }

        /// <summary>
        /// A collider, or a component answering OnClick or OnPress (a UIEventListener, UIButton,
        /// UIToggle, a view's own handler), is on the object.
        /// </summary>
        static bool TakesTaps(GameObject go)
        {
            return go.GetComponents<Component>().Any(c => c is Collider
                || (c is MonoBehaviour && (Handles(c.GetType(), "OnClick") || Handles(c.GetType(), "OnPress"))));
        }

        static bool Handles(Type type, string message)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null)
                {
                    return true;
                }
            }

            return false;
        }

        // Colliders are on the object and all of them are switched off.
        static bool SwitchedOff(GameObject go)
        {
            var colliders = go.GetComponents<Collider>();
            return colliders.Length > 0 && colliders.All(c => !c.enabled);
        }

        // What a touch on the object reaches: the object when it takes taps, else the first object under
        // it that does, else the nearest one above it.
        static GameObject TapTarget(GameObject go)
        {
            if (TakesTaps(go))
            {
                return go;
            }

            var below = go.GetComponentsInChildren<Transform>().Select(t => t.gameObject).FirstOrDefault(TakesTaps);
            if (below != null)
            {
                return below;
            }

            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                if (TakesTaps(t.gameObject))
                {
                    return t.gameObject;
                }
            }

            return go;
        }

        // UICamera raycasts only enabled colliders: through a target whose colliders are all switched off
        // the touch reaches the last shown object with an enabled collider at the point, else nothing (null).
        static GameObject TapTarget(GameObject go, Vector3 point)
        {
            var target = TapTarget(go);
            return SwitchedOff(target) ? HitBeside(target, point) : target;
        }

        // The last shown object other than the target whose enabled collider is at the point, else null.
        static GameObject HitBeside(GameObject target, Vector3 point)
        {
            return Shown().Where(other => other != target && Hit(other, point)).LastOrDefault();
        }

        // The labels of the object and of the objects under it that take no tap of their own.
        static IEnumerable<UILabel> Labels(GameObject go)
        {
            foreach (var label in go.GetComponents<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)))
            {
                yield return label;
            }

            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeInHierarchy && !TakesTaps(child.gameObject))
                {
                    foreach (var label in Labels(child.gameObject))
                    {
                        yield return label;
                    }
                }
            }
        }

        /// <summary>
        /// The scene's objects that the code finds by name or tag, with the field values that their
        /// components read. Everything is built inactive and woken at the end, as a scene loads; the
        /// object carrying GameLoop comes last, since its Awake starts the game.
        /// </summary>
        public static GameObject BuildScene()
        {
            Roots.Clear();
            // Kept across scene loads (GameLoop's Awake looks for it first), so it is made once.
            if (GameObject.Find("GameAnalytics") == null)
            {
                var analytics = Inactive("GameAnalytics");
                analytics.AddComponent<GameAnalytics>();
                UnityEngine.Object.DontDestroyOnLoad(analytics);
            }

            var uiRoot = Inactive("UI Root", "UIRoot");
            uiRoot.AddComponent<UIRoot>();
            uiRoot.AddComponent<UIPanel>();
            Camera(uiRoot, "UIMainCamera").gameObject.AddComponent<UICamera>();
            Camera(uiRoot, "UIDialogCamera").gameObject.AddComponent<UICamera>();
            Camera(uiRoot, "Match3UICamera");
            Camera(uiRoot, "UITavernCamera");
            Child(uiRoot, "HudTextPanel", "HudTextPanel").AddComponent<UIPanel>();
            Child(uiRoot, "TooltipPanel", "TooltipPanel").AddComponent<UIPanel>();
            var builderBounds = Child(uiRoot, "BuilderBounds", "BuilderBounds").AddComponent<UIWidget>();
            var pool = Child(uiRoot, "PrefabPool").AddComponent<PrefabPool>();
            pool.ActivePoolGo = Child(pool.gameObject, "ActivePool").transform;
            pool.StoragePoolGo = Child(pool.gameObject, "StoragePool").transform;

            // The game camera (the map, the city and the match-3 field) and the tavern's camera move in the UI's
            // units, under its root.
            var gameCamera = Camera(uiRoot, "GameCamera");
            var cameraDrag = gameCamera.gameObject.AddComponent<UIDraggableCamera>();
            var cameraScale = gameCamera.gameObject.AddComponent<CameraScale>();
            cameraScale.Cameras = new List<Camera> { gameCamera };
            cameraScale.UiRoot = uiRoot.GetComponent<UIRoot>();
            cameraScale.Bounds = builderBounds;
            cameraScale.DraggableCamera = cameraDrag;
            var tavernCamera = Camera(Child(uiRoot, "Tavern"), "TavernCamera");
            tavernCamera.gameObject.AddComponent<UIDraggableCamera>().rootForBounds = Child(tavernCamera.transform.parent.gameObject, "TavernBounds").AddComponent<UIWidget>().transform;

            var backgroundCamera = Inactive("BackgroundCamera", "BackgroundCamera");
            backgroundCamera.AddComponent<Camera>();

            var textureCamera = Inactive("BackgroundTextureCamera", "BackgroundTextureCamera");
            textureCamera.AddComponent<Camera>();
            var scaler = textureCamera.AddComponent<CameraViewportScaler>();
            scaler.TopLeftWidget = Child(textureCamera, "TopLeft").transform;
            scaler.BottomRightWidget = Child(textureCamera, "BottomRight").transform;
            var viewport = textureCamera.AddComponent<UIViewport>();
            viewport.sourceCamera = backgroundCamera.GetComponent<Camera>();
            viewport.topLeft = scaler.TopLeftWidget;
            viewport.bottomRight = scaler.BottomRightWidget;

            Inactive("EffectsCamera", "EffectsCamera").AddComponent<Camera>();

            var batch = Inactive("BatchController", "BatchController");
            batch.AddComponent<Camera>();
            batch.AddComponent<BatchAtlasController>();

            Inactive("JabberChatManager", "JabberChatManager").AddComponent<JabberChatManager>();

            var vignetteRoot = Inactive("OverlayVignette");
            var vignette = vignetteRoot.AddComponent<OverlayVignette>();
            vignette.VignetteGo = Child(vignetteRoot, "Vignette");
            vignette.Vignette = vignette.VignetteGo.AddComponent<MeshRenderer>();
            vignette.TextGo = Child(vignetteRoot, "Text");
            vignette.Text = vignette.TextGo.AddComponent<TextMesh>();
            vignette.MovieText = Child(vignetteRoot, "MovieText").AddComponent<TextMesh>();
            vignette.MovieTextShadow = Child(vignetteRoot, "MovieTextShadow").AddComponent<TextMesh>();
            vignette.VignetteCustomGo = Child(vignetteRoot, "VignetteCustom");
            vignette.VignetteCustomMeshRenderer = vignette.VignetteCustomGo.AddComponent<MeshRenderer>();
            vignette.VignetteMovieMeshRenderer = Child(vignetteRoot, "VignetteMovie").AddComponent<MeshRenderer>();

            var audio = Inactive("Audio");
            var sound = audio.AddComponent<SoundManagerCustom>();
            sound.soundPlace = Child(audio, "Sound");
            sound.sfxPlace = Child(audio, "Sfx");
            sound.AtmospherePlace = Child(audio, "Atmosphere");

            var loaderRoot = Inactive("BundlesLoader");
            var loader = loaderRoot.AddComponent<BundlesLoader>();
            loader.Panel = Child(loaderRoot, "Panel");
            loader.Percent = Child(loader.Panel, "Percent").AddComponent<TextMesh>();
            loader.PercentShadow = Child(loader.Panel, "PercentShadow").AddComponent<TextMesh>();
            loader.LogoSprite = Child(loader.Panel, "Logo").AddComponent<UI2DSprite>();
            loader.BackgroundSprite = Child(loader.Panel, "Background").AddComponent<UI2DSprite>();
            loader.AdviceObject = Child(loader.Panel, "Advice");
            loader.AdviceBackground = loader.AdviceObject.AddComponent<UISprite>();
            loader.AdviceBackgroundWidget = loader.AdviceBackground;
            loader.AdviceLabel = Child(loader.AdviceObject, "AdviceLabel").AddComponent<UILabel>();
            loader.AdviceBackgroundHorizontalSize = new Vector2(900, 120);
            loader.AdviceBackgroundVerticalSize = new Vector2(600, 160);
            loader.ProgressBarMain = ProgressBar(loader.Panel, "ProgressBarMain");
            loader.ProgressBarBackground = ProgressBar(loader.Panel, "ProgressBarBackground");

            // Tells the code the screen's size and orientation, and sets the UI's height for it.
            Inactive("ScreenInfo").AddComponent<ScreenInfo>();

            var gameLoop = Inactive("GameLoop");
            gameLoop.AddComponent<GameLoop>();

            foreach (var root in Roots)
            {
                root.SetActive(true);
            }

            return gameLoop;
        }

        static readonly List<GameObject> Roots = new List<GameObject>();

        static GameObject Inactive(string name, string tag = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (tag != null)
            {
                go.tag = tag;
            }

            Roots.Add(go);
            return go;
        }

        static GameObject Child(GameObject parent, string name, string tag = null)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            if (tag != null)
            {
                go.tag = tag;
            }

            return go;
        }

        // An orthographic camera whose view is two units high, as NGUI's cameras are.
        static Camera Camera(GameObject parent, string tag)
        {
            var camera = Child(parent, tag, tag).AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 1;
            return camera;
        }

        static ProgressBarLoader ProgressBar(GameObject parent, string name)
        {
            var go = Child(parent, name);
            var widget = go.AddComponent<UIWidget>();
            widget.width = 600;
            widget.height = 40;
            go.AddComponent<ParticleSystemLayer>();
            var bar = go.AddComponent<ProgressBarLoader>();
            bar.ReferenceWidget = widget;
            bar.ProgressSprite = Sprite.Create(new Texture2D(64, 32), new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f));
            bar.ProgressMaterial = new Material(Shader.Find("Unlit/Transparent"));
            bar.LeftBorder = 0.25f;
            bar.RightBorder = 0.75f;
            return bar;
        }
    }
}
