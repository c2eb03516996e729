namespace Host
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Assets.AssetLib;
    using Assets.game;
    using Assets.game.Components;
    using Assets.game.Components.BatchController;
    using Assets.game.config;
    using Assets.game.stateManager.display;
    using Assets.game.views;
    using Assets.game.views.Dialogs;
    using Assets.Jabber;
    using Assets.preloader;

    using GameAnalyticsSDK;

    using GameServer;

    using UnityEngine;

    /// <summary>
    /// The engine's part of the game: builds the scene's objects, starts the game-server stand-in and
    /// runs the frame loop until the first screen is up.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One minute at 60 frames a second.
        /// </summary>
        public const int FrameLimit = 3600;

        public static int Main(string[] args)
        {
            int exceptions = 0;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception)
                {
                    exceptions++;
                }
            };

            using (var server = new GameServerStandIn())
            {
                server.Log = message => Console.WriteLine("game server: " + message);
                server.Start();
                Console.WriteLine("game server stand-in on " + server.Url);
                PointAt(server);

                EngineLoop.SceneBuilder = level => BuildScene();
                BuildScene();

                string stage = null;
                RunFrames(() =>
                {
                    string now = Stage();
                    if (now != stage)
                    {
                        stage = now;
                        Console.WriteLine(stage);
                    }

                    return exceptions > 0 || EngineLoop.QuitRequested || ConnectionLost() || FirstScreen() != null;
                }, FrameLimit);

                var screen = FirstScreen();
                if (exceptions > 0)
                {
                    Console.WriteLine("stopped: the game threw an exception");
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
                return 0;
            }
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

            foreach (var dialog in UnityEngine.Object.FindObjectsOfType<UiDialogController>())
            {
                stage += ", dialog " + dialog.Id;
            }

            return stage;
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
            Child(uiRoot, "BuilderBounds", "BuilderBounds").AddComponent<UIWidget>();
            var pool = Child(uiRoot, "PrefabPool").AddComponent<PrefabPool>();
            pool.ActivePoolGo = Child(pool.gameObject, "ActivePool").transform;
            pool.StoragePoolGo = Child(pool.gameObject, "StoragePool").transform;

            var gameCamera = Inactive("GameCamera", "GameCamera");
            gameCamera.AddComponent<Camera>();
            gameCamera.AddComponent<UIDraggableCamera>();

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
            Inactive("TavernCamera", "TavernCamera").AddComponent<Camera>();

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

        static Camera Camera(GameObject parent, string tag)
        {
            return Child(parent, tag, tag).AddComponent<Camera>();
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
