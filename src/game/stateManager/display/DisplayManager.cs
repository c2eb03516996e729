/*
 * Finds the scene's cameras, UI root, loader and helper objects by tag, then runs the UI as a
 * stack: one full screen at a time, dialogs queued by priority, and side views for shop,
 * inventory, credits, comics and conversations. Init must run before anything else, because it
 * assigns the root, cameras and loader that every other method uses. Dialogs reach shared state
 * through callbacks: DestroyedView promotes waiting dialogs, and RemoveDialog with SetFadeState
 * keeps the black fade just under the top dialog. A keyed pool of inactive template objects serves
 * repeated widgets such as tooltips, and ShowScreen clears it on each screen change.
 * EnableBatchBackground renders static background objects once into a texture and hides them;
 * DisableBatchBackground frees that texture.
 */
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.Components.BatchController;
using Assets.game.modelsView.content;
using Assets.game.views;
using Assets.game.views.Comix;
using Assets.game.views.Dialogs;
using Assets.game.views.Dialogs.uiTavern;
using Assets.game.views.Inventory;
using Assets.game.views.JabberChat;
using Assets.game.views.Widgets;
using Assets.Jabber;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using System;
using Assets.game.logger;
using Assets.preloader;

namespace Assets.game.stateManager.display
{
    /// <summary>
    /// Most members use fields that only Init assigns, so calling them before Init fails on null
    /// references.
    /// </summary>
    public class DisplayManager : IDisposable
    {
        /// <summary>
        /// Only stores the state manager; no scene lookup happens until Init.
        /// </summary>
        public DisplayManager(StateManager stateManager)
        {
            _stateManager = stateManager;
        }

        /// <summary>
        /// Главная камера
        /// </summary>
        public Camera UIMainCamera;
        /// <summary>
        /// These cameras are filled by Init from objects found by tag; a missing tag makes Init
        /// throw on GetComponent.
        /// </summary>
        public Camera UIDialogCamera;
        public Camera Match3UICamera;
        public Camera GameCamera;
        public Camera EffectsCamera;
        public Camera BackgroundCamera;
        public Camera BackgroundTextureCamera;
        /// <summary>
        /// Taken from the background texture camera; EnableBatchBackground uses it to size the
        /// square render texture.
        /// </summary>
        public CameraViewportScaler BackgroundCameraViewportScaler;
        public Camera TavernCamera;
        public Camera UITavernCamera;
        public GameObject HudTextPanel;
        /// <summary>
        /// Default parent for tooltips; LoadTooltip swaps in the tavern's own panel for targets on
        /// the tavern layer.
        /// </summary>
        private GameObject _tooltipPanel;
        public BundlesLoader BundlesLoader;
        public OverlayVignette Vignette;

        public string ResourcesImageUrl;
        /// <summary>
        /// Created by AddFade; SetFadeState reads it without a null check, so AddFade must run
        /// before any dialog is shown or removed.
        /// </summary>
        public GameObject Fade;
        public GameObject BuilderBounds;

        /// <summary>
        /// Гейм обджекты создаются в пулле для того, чтоб они не пересоздавались каждый раз при удалении/создании других объектов
        /// </summary>
        public ItemPrefabPool MainPool { get; set; }

        /// <summary>/// Контейнер для пула игровых обьектов/// </summary>
        private Dictionary<string, GameObject> _poolGameObjectsDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Перовый экран запущен
        /// </summary>
        public bool FirstStartedMainScreen;

        private StateManager _stateManager;
        /// <summary>
        /// The active full screen; InnerShowScreen destroys it and replaces it.
        /// </summary>
        private UiScreenView _current;
        /// <summary>
        /// The dialog treated as on top; null means no dialog is open, which ShowDialog and
        /// ShowDialogСondition both test.
        /// </summary>
        private UiDialogController _currentDialog;
        private UiShopView _currentShopView;
        private UiInventoryView _currentInventoryView;
        private UiComixController _currentUiComix;
        private UiConversationController _currentUiConversationController;

        private bool _isGameLoaded;
        private GameObject _parent;
        private GameObject _poolGameObject;
        private GameObject _loader;

        /// <summary>
        /// Shown dialogs in the order they were shown; the last entry is the top one, used to
        /// restore _currentDialog and to place the fade.
        /// </summary>
        private List<UiDialogController> openDialogs = new List<UiDialogController>();
        /// <summary>
        /// Dialogs already created and initialised but held back by ShowDialog's priority check;
        /// DestroyedView promotes them one at a time.
        /// </summary>
        private List<UiDialogController> waitDialogs = new List<UiDialogController>();
        private string _tagBatchAll = "BackgroundStatic";
        private string _tagBatchInMatch3 = "BackgroundStaticInMatch3";
        /// <summary>
        /// Atlas components keyed by atlas name, filled only by successful LoadAtlas calls.
        /// </summary>
        private Dictionary<string, UIAtlas> _cachedAtlas = new Dictionary<string, UIAtlas>();
        /// <summary>
        /// At most one conditional dialog is pending; ShowDialogСondition disposes the previous
        /// timer before creating a new one.
        /// </summary>
        private Timer _showDialogСonditionTimer;

        public BatchAtlasController BatchController;
        public GameObject Root { get { return _parent; } }

        public UiScreenView CurrentScreen { get { return _current; } }
        public UiDialogController CurrentDialog { get { return _currentDialog; } }
        public UiShopView CurrentShopView { get { return _currentShopView; } }
        public UiInventoryView CurrentInventoryView { get { return _currentInventoryView; } }
        public UiComixController CurrentComix { get { return _currentUiComix; } }
        public UiConversationController CurrentConversationController { get { return _currentUiConversationController; } }
        private UiHUDText _uiHUDText;
        /// <summary>
        /// Set by ShowScreen and cleared in the asset callback of InnerShowScreen, so a second
        /// ShowScreen during a load is rejected.
        /// </summary>
        public bool IsLoadingScreen { get; private set; }
        public UIRoot UiRoot { get; private set; }
        public JabberChatManager JabberChatManager { get; private set; }

        /// <summary>
        /// Order matters here: the loader is initialised before the pool and fonts, ChangeQuality
        /// loads prefabs through the state manager's content list, and the orientation handler is
        /// subscribed before being fired once at the end.
        /// </summary>
        public void Init(string resourcesImageUrl)
        {
            ResourcesImageUrl = resourcesImageUrl;
            UIMainCamera = GameObject.FindWithTag("UIMainCamera").GetComponent<Camera>();
            UIDialogCamera = GameObject.FindWithTag("UIDialogCamera").GetComponent<Camera>();
            Match3UICamera = GameObject.FindWithTag("Match3UICamera").GetComponent<Camera>();
            GameCamera = GameObject.FindWithTag("GameCamera").GetComponent<Camera>();
            BackgroundCamera = GameObject.FindWithTag("BackgroundCamera").GetComponent<Camera>();
            BackgroundTextureCamera = GameObject.FindWithTag("BackgroundTextureCamera").GetComponent<Camera>();
            // The texture camera stays off and inactive except for the few lines inside
            // EnableBatchBackground that render with it.
            BackgroundTextureCamera.gameObject.SetActive(false);
            BackgroundCameraViewportScaler = BackgroundTextureCamera.GetComponent<CameraViewportScaler>();
            BackgroundTextureCamera.enabled = false;
            EffectsCamera = GameObject.FindWithTag("EffectsCamera").GetComponent<Camera>();
            TavernCamera = GameObject.FindWithTag("TavernCamera").GetComponent<Camera>();
            UITavernCamera = GameObject.FindWithTag("UITavernCamera").GetComponent<Camera>();
            TavernCamera.gameObject.SetActive(false);
            HudTextPanel = GameObject.FindWithTag("HudTextPanel");
            _tooltipPanel = GameObject.FindWithTag("TooltipPanel");
            BuilderBounds = GameObject.FindWithTag("BuilderBounds");
            _loader = GameObject.Find("BundlesLoader");
            BundlesLoader = _loader.GetComponent<BundlesLoader>();
            BundlesLoader.Init(_stateManager, false);
            var overlayVignette = GameObject.Find("OverlayVignette");
            Vignette = overlayVignette.GetComponent<OverlayVignette>();

            _parent = GameObject.FindWithTag("UIRoot");
            UiRoot = _parent.GetComponent<UIRoot>();

            // The container is parented under the UI root with unit scale so NGUI copies keep
            // their scale, and deactivated so pooled templates under it never render or update.
            _poolGameObject = new GameObject("PoolGameObject(DisplayManager)");
            _poolGameObject.transform.parent = _parent.transform;
            _poolGameObject.transform.localScale = Vector3.one;
            _poolGameObject.SetActive(false);

            // Dispose removes this pool by the same "Main" key; four dialog backgrounds are
            // preloaded into it.
            MainPool = PrefabPool.Instance.AddItemPool(_stateManager, "Main");
            MainPool.PreloadPool("UIDialogBackground", 4, null, false);

            GameObject batchController = GameObject.FindWithTag("BatchController");
            // A missing batch controller is only logged; Init continues and BatchController stays
            // null.
            if (batchController != null)
            {
                BatchController = batchController.GetComponent<BatchAtlasController>();
                BatchController.Init(_stateManager);
            }
            else
                GameLogger.LogError("BatchController not found!");

            ScreenInfo.OnOrientationChange += OnResolutionChange;

            // The HUD text helper draws into the tagged HUD panel; its speed starts at 1 but
            // ShowHUDText resets it on every call.
            _uiHUDText = new UiHUDText(_stateManager, HudTextPanel);
            _uiHUDText.SetSpeed(1f);
            JabberChatManager = GameObject.FindWithTag("JabberChatManager").GetComponent<JabberChatManager>();
            JabberChatManager.Init(_stateManager);

            // Applies the HD or SD font and atlas variants once at startup.
            ChangeQuality(ScreenInfo.IsHD);

            // Инициализация социальных сервисов
            _stateManager.SocialServices.Init(_stateManager);

            // Fires every subscriber, OnResolutionChange included, once so layout is processed at
            // startup without waiting for a real orientation change.
            if (ScreenInfo.OnOrientationChange != null)
                ScreenInfo.OnOrientationChange();
        }

        /// <summary>
        /// For each of three fonts and two atlases, loads the reference prefab and points its
        /// replacement at the HD or SD variant, so NGUI widgets that use the reference asset draw
        /// with the chosen variant. Example: isHD false sets "interface" to forward to
        /// "interface_sd".
        /// </summary>
        private void ChangeQuality(bool isHD)
        {
            // font 0
            var font = LoadPrefab("SNR65").GetComponent<UIFont>();
            var replacementFont = LoadPrefab(isHD ? "SNR65_HD" : "SNR65_SD").GetComponent<UIFont>();
            if (font.replacement != replacementFont) font.replacement = replacementFont;
            // font 1
            var font2 = LoadPrefab("Numbers").GetComponent<UIFont>();
            var replacementFont2 = LoadPrefab(isHD ? "Numbers_HD" : "Numbers_SD").GetComponent<UIFont>();
            if (font2.replacement != replacementFont2) font2.replacement = replacementFont2;
            // font 2
            var font3 = LoadPrefab("TotemRush").GetComponent<UIFont>();
            var replacementFont3 = LoadPrefab(isHD ? "TotemRush_HD" : "TotemRush_SD")
                .GetComponent<UIFont>();
            if (font3.replacement != replacementFont3) font3.replacement = replacementFont3;

            // atlas 0
            var atlas = LoadPrefab("interface").GetComponent<UIAtlas>();
            var replacementAtlas = LoadPrefab(isHD ? "interface_hd" : "interface_sd").GetComponent<UIAtlas>();
            if (atlas.replacement != replacementAtlas) atlas.replacement = replacementAtlas;
            // atlas 1
            var atlas2 = LoadPrefab("interface_others").GetComponent<UIAtlas>();
            var replacementAtlas2 = LoadPrefab(isHD ? "interface_hd_others" : "interface_sd_others").GetComponent<UIAtlas>();
            if (atlas2.replacement != replacementAtlas2) atlas2.replacement = replacementAtlas2;

            // After the swap the variant no longer referenced becomes unused, and this call lets
            // Unity release it.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// The font is always Totemrush whatever the caller wants, and the speed is set on the
        /// shared HUD helper after showing, so it also applies to later texts until the next call
        /// changes it.
        /// </summary>
        public void ShowHUDText(string text, Color? color, Vector3 pos, string type = "", float timeWait = 0, int size = 75, float speed =0.8f)
        {
            _uiHUDText.ShowHUDText(text, color, pos, type, timeWait, size, FontType.Totemrush);
            _uiHUDText.SetSpeed(speed);
        }

        /// <summary>
        /// Обработчик для перерасчета размеров UI виджетов (UITable, UITexture, UIAnchor и т.д.) при изменении экрана/ориентации/и т.д.
        /// </summary>
        private void OnResolutionChange()
        {
            // Sends the "ProcessText" message to every NGUI object so text and layout widgets can
            // recompute for the new screen size.
            NGUITools.Broadcast("ProcessText");
            if (BuilderBounds != null)
                BuilderBounds.GetComponent<UIWidget>().UpdateAnchors();
        }

        /// <summary>
        /// Добавляет на сцену черный экран
        /// </summary>
        public void AddFade()
        {
            // The fade is instantiated fresh from the "fade_view" content entry under the UI root,
            // without the pool.
            Fade = AddChild(_parent, "fade_view");
        }

        public void LoadImageByUrl(string url, Action<Texture2D> onComplete, Action<string> onError)
        {
            // This class is not a MonoBehaviour, so the coroutine is hosted on the UI root; it
            // stops if that object is disabled or destroyed.
            UiRoot.StartCoroutine(Load(url, onComplete, onError));
        }

        IEnumerator Load(string url, Action<Texture2D> onComplete, Action<string> onError)
        {
            var www = new WWW(url);
            yield return (www);
            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    Texture2D texture = www.texture;
                    if (texture != null)
                    {
                        if (onComplete != null) onComplete(texture);
                        www.Dispose();
                    }
                    else if(onError != null) onError(www.error);
                }
                catch
                {
                    if (onError != null) onError(www.error);
                }
            }
            else
            {
                try
                {
                    if (onError != null) onError(www.error);
                }
                catch(Exception e )
                {
                    GameLogger.Log("error = " + e.Message);
                }
            }
        }

        /// <summary>
        /// Возвращает объекты для батчинга
        /// </summary>
        /// <param name="isMatch3">Находимся ли сейчас в матч3 для дополнительных объектов батчинга</param>
        /// <returns></returns>
        public List<GameObject> GetObjectForBatching(bool isMatch3)
        {
            var resultObj = new List<GameObject>(GameObject.FindGameObjectsWithTag(_tagBatchAll));
            if (isMatch3)
            {
                resultObj.AddRange(GameObject.FindGameObjectsWithTag(_tagBatchInMatch3));
            }
            return resultObj;
        }

        /// <summary>
        /// Включить батчинг окружения для определенной вьюхи
        /// </summary>
        /// <param name="isMatch3">Находимся ли сейчас в матч3 для дополнительных объектов батчинга</param>
        /// <param name="view"></param>
        public void EnableBatchBackground(bool isMatch3, UiScreenView view)
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer
            || Application.platform == RuntimePlatform.OSXWebPlayer
            || Application.platform == RuntimePlatform.WindowsWebPlayer)
                return;
            var match3BackgroundTexture = LayerMask.NameToLayer("Match3BackgroundTexture");
            var objectForBatching = GetObjectForBatching(isMatch3 || ScreenInfo.IsOldDevice());
            var objectForBatchingCount = objectForBatching.Count;
            foreach (var item in objectForBatching)
            {
                NGUITools.SetLayer(item, match3BackgroundTexture);
            }

            var textureBackground = view.GetTextureBackground();
            // The objects are already moved to the new layer even when this returns early with
            // nothing to bake.
            if (objectForBatchingCount == 0 || textureBackground == null) return;

            // убираем фон под текстурой
            textureBackground.SetAnchor(_parent, 0, 0, 0, 0);

            // перерисовываем анчоры
            textureBackground.updateAnchors = UIRect.AnchorUpdate.OnStart;
            textureBackground.UpdateAnchors();

            // обновляем вьювпорт рендер камеры для текущего разрешения устройства
            BackgroundCameraViewportScaler.UpdateViewportRect();
            // Example: a side of 1024 gives a 1024 texture, or 512 on an old device; the widget is
            // still set to 1024 at the end, so the smaller texture is stretched.
            var size = BackgroundCameraViewportScaler.GetRectSide();
            var sizePowOf2 = ScreenInfo.IsOldDevice() ? size / 2 : size;
            // Square texture with a 24-bit depth buffer; it lives only until its pixels are
            // copied.
            var bigTexture = new RenderTexture(sizePowOf2, sizePowOf2, 24, RenderTextureFormat.ARGB32);
            bigTexture.wrapMode = TextureWrapMode.Clamp;

            //моментальное отрисовывание камеры в текстуру
            BackgroundTextureCamera.gameObject.SetActive(true);
            BackgroundTextureCamera.enabled = true;
            BackgroundTextureCamera.targetTexture = bigTexture;
            // Runs the viewport component's update right away so the camera rect is current for
            // the synchronous Render call in this same frame.
            BackgroundTextureCamera.GetComponent<UIViewport>().LateUpdate();
            BackgroundTextureCamera.Render();

            textureBackground.enabled = false;

            //копирование с RenderTexture в Texture2D
            RenderTexture.active = bigTexture;
            // No mipmaps, linear colour space; this Texture2D stays owned by the widget and
            // DisableBatchBackground destroys it.
            var texture = new Texture2D(bigTexture.width, bigTexture.height, TextureFormat.ARGB32, false, true);

            texture.ReadPixels(new Rect(0, 0, bigTexture.width, bigTexture.height), 0, 0);
            // Apply uploads the read pixels to the GPU; without it the widget would show the
            // texture's old contents.
            texture.Apply();

            //назначаем основным для фона только что отображенную текстуру
            textureBackground.mainTexture = texture;
            //для чистоты кода. можно наверное и убрать
            RenderTexture.active = null;
            BackgroundTextureCamera.targetTexture = null;
            // The render texture is destroyed at once because only the Texture2D copy is kept.
            UnityEngine.Object.DestroyImmediate(bigTexture);
            BackgroundTextureCamera.gameObject.SetActive(false);
            BackgroundTextureCamera.enabled = false;

            //отключить объекты для батчинга
            foreach (var item in objectForBatching)
            {
                // Unity's overloaded null check also skips objects destroyed since the list was
                // built.
                if (item != null && item.gameObject != null)
                {
                    item.SetActive(false);
                }
            }

            //включить фон в режиме текстуры
            textureBackground.enabled = true;
            // Clearing the anchors keeps the widget at the fixed square size below instead of
            // re-stretching to the screen.
            GameObject anchorObject = null;
            textureBackground.SetAnchor(anchorObject);
            textureBackground.ResetAnchors();
            textureBackground.width = size;
            textureBackground.height = size;
        }

        /// <summary>
        /// Destroys the baked texture and hides the widget; the objects that EnableBatchBackground
        /// deactivated are not turned back on here.
        /// </summary>
        public void DisableBatchBackground(UiScreenView view)
        {
            var textureBackground = view.GetTextureBackground();
            if (textureBackground != null)
            {
                if (textureBackground.mainTexture != null)
                {
                    UnityEngine.Object.DestroyImmediate(textureBackground.mainTexture);
                }
                textureBackground.mainTexture = null;
                textureBackground.enabled = false;
            }
        }

        /// <summary>
        /// Сдвигает depth у всего дерева объектов, где это возможно
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="depth"></param>
        public void SetDepthRecursively(Transform parent, int depth)
        {
            var widget = parent.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.depth += depth;
            }

            for (var i = 0; i < parent.childCount; i++)
            {
                SetDepthRecursively(parent.GetChild(i), depth);
            }
        }

        /// <summary>
        /// Passed to dialogs through InnerInit and called when one is destroyed. It drops the
        /// dialog from both lists, destroys all waiting dialogs if ClearWaitDialogs is set, makes
        /// the last open dialog current, then shows the waiting dialog with the highest
        /// PriorityLevel.
        /// </summary>
        private void DestroyedView(IView view)
        {
            if (view is UiDialogController)
            {
                var dialog = view as UiDialogController;

                if (waitDialogs.Contains(dialog)) waitDialogs.Remove(dialog);

                openDialogs.Remove(dialog);

                if (dialog.ClearWaitDialogs)
                {
                    foreach (var item in waitDialogs)
                    {
                        UnityEngine.Object.Destroy(item.gameObject);
                    }
                    waitDialogs.Clear();
                }

                if (_currentDialog == dialog)
                {
                    _currentDialog = openDialogs.Count > 0 ? openDialogs.Last() : null;
                }

                UiDialogController dialogButMaybeHasHighestPriority = null;
                // Starts at -1 with a strict comparison, so a waiting dialog is picked only if its
                // PriorityLevel is above -1, and among equals the one queued first wins. Example:
                // waiting priorities 2, 5, 5 promote the first 5.
                var screenLevelDialogIndex = -1;
                foreach (var item in waitDialogs)
                {
                    if (screenLevelDialogIndex < item.PriorityLevel)
                    {
                        dialogButMaybeHasHighestPriority = item;
                        screenLevelDialogIndex = item.PriorityLevel;
                    }
                }

                if (dialogButMaybeHasHighestPriority != null)
                {
                    waitDialogs.Remove(dialogButMaybeHasHighestPriority);
                    ShowCurrentDialog(dialogButMaybeHasHighestPriority);
                }
            }
        }

        /// <summary>
        /// The dialog is recorded and made current before Show, so anything Show triggers already
        /// sees it in openDialogs.
        /// </summary>
        private void ShowCurrentDialog(UiDialogController viewForOpen)
        {
            openDialogs.Add(viewForOpen);
            _currentDialog = viewForOpen;
            viewForOpen.Show();
        }

        /// <summary>
        /// Searches only shown dialogs, not waiting ones; returns the first with that Id or null.
        /// </summary>
        public UiDialogController FindOpenDialog(string dialogName)
        {
            return openDialogs.Find(item => item.Id == dialogName);
        }

        /// <summary>
        /// Hides every open dialog and empties the list; waiting dialogs and _currentDialog are not
        /// touched here.
        /// </summary>
        public void CloseAllDialogs()
        {
            foreach (var item in openDialogs)
            {
                item.Hide();
            }
            openDialogs.Clear();
        }

        /// <summary>
        /// Returns false while another screen is loading, though the pool is cleared even then.
        /// With a dialog open and no tavern, the dialog is hidden first and the load starts from
        /// its destroy callback; ClearWaitDialogs makes queued dialogs get destroyed instead of
        /// promoted.
        /// </summary>
        public bool ShowScreen(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            ClearPool();

            if (IsLoadingScreen)
                return false;
            IsLoadingScreen = true;

            bool fromTavern = openDialogs.Find(item => item.Id == "UITavern") != null;

            if (_currentDialog != null && !fromTavern)
            {
                // Assigning null drops any handlers already attached, so only the screen switch
                // runs when this dialog is destroyed.
                _currentDialog.OnDestroyedDialog = null;
                _currentDialog.OnDestroyedDialog += () => UiRoot.StartCoroutine(InnerShowScreen(viewName, param, onLoadingCompleteCallback, false));
                _currentDialog.ClearWaitDialogs = true;
                _currentDialog.Hide();
            }
            else
            {
                UiRoot.StartCoroutine(InnerShowScreen(
                    viewName,
                    param,
                    onLoadingCompleteCallback,
                    fromTavern
                    ));
            }

            return true;
        }

        /// <summary>
        /// Shows the loader, stops effect sounds and destroys the old screen, waits five frames,
        /// collects garbage, unloads unused assets while waiting for that to finish, collects
        /// again, and only then loads the new prefab. The loader stays up until the new screen
        /// raises OnObjectsInitialized.
        /// </summary>
        private IEnumerator InnerShowScreen(string viewName, Dictionary<string, object> param, Action onLoadingCompleteCallback, bool fromTavern)
        {
            // инициализивация переменной из параметров
            var customLoader = fromTavern || param != null && param.ContainsKey("isVignette") && (bool)param["isVignette"];

            _stateManager.Display.BundlesLoader.SetCustomShow(customLoader);
            _stateManager.Display.BundlesLoader.ShowLoader();
            _stateManager.SoundManager.StopAllFxSounds();
            if (_current != null)
            {
                _current.DoDestroy(true);
            }

            // Cleared before the waits, so CurrentScreen is null during the transition and
            // ShowDialogСondition's main-screen check fails.
            _current = null;
            //ждем для того чтоб кадр дорисовался
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            GC.Collect();

            //очищаем ресурсы
            var resourceClear = Resources.UnloadUnusedAssets();
            while (!resourceClear.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
            GC.Collect();

            var viewDescription = _stateManager.Views.ContentsView[viewName];
            IsLoadingScreen = true;
            // The final true is the async flag in the same position LoadPrefab uses, so the screen
            // is built in the callback rather than from the return value.
            AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(GameObject), (obj) =>
            {
                IsLoadingScreen = false;
                var prefabGameObject = obj as GameObject;
                var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);
                var newScreenView = childGameObject.GetComponent<UiScreenView>();
                // Subscribed before InnerInit so an initialisation finished inside InnerInit still
                // hides the loader.
                newScreenView.OnObjectsInitialized += OnHideLoader;
                _current = newScreenView;
                newScreenView.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback);
            }, true);
        }

        /// <summary>
        /// Скрывает лоадер
        /// </summary>
        private void OnHideLoader()
        {
            _stateManager.Display.BundlesLoader.HideLoader();
        }

        /// <summary>
        /// Вызывает диалог при выполнении условия
        /// </summary>
        /// <param name="predicate">Условие</param>
        /// <param name="viewName">Имя окна</param>
        /// <param name="param">Параметры</param>
        /// <param name="onLoadingCompleteCallback">Калбек который вызовется при прогрузке диалога</param>
        public void ShowDialogСondition(Func<bool> predicate, string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            if (_showDialogСonditionTimer != null) _showDialogСonditionTimer.Dispose();

            _showDialogСonditionTimer = Timer.Create(1.0f, () =>
            {
                if (_currentDialog != null || !(_current is UiMainScreenView ) || !predicate()) return;
                ShowDialog(viewName, param, onLoadingCompleteCallback);
                _showDialogСonditionTimer.Dispose();
            }, false);
        }

        /// <summary>
        /// The chat dialog lives on the chat manager object rather than being loaded, so it is
        /// initialised once here with the same destroy, show and late-destroy hooks that ShowDialog
        /// attaches.
        /// </summary>
        public void InitJabberDialog()
        {
            var view = JabberChatManager.Dialog;
            view.InnerInit("UiJabberChatDialog", _stateManager, null, null, DestroyedView);
            view.OnShow += () => SetFadeState(view);
            view.OnDestroyedDialogLate += RemoveDialog;
        }

        /// <summary>
        /// Skips the priority check and waiting list; the chat dialog is shown and made current at
        /// once.
        /// </summary>
        public void ShowJabberDialog()
        {
            ShowCurrentDialog(JabberChatManager.Dialog);
        }

        /// <summary>
        /// Uses LoadAsset's return value directly, so it relies on the prefab being returned
        /// synchronously. The dialog is placed 10000 units up before InnerInit. It is shown now or
        /// added to the waiting list depending on the priority check below.
        /// </summary>
        public UiDialogController ShowDialog(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            GameLogger.Log("ShowDialog:" + viewName);
            var viewDescription = _stateManager.Views.ContentsView[viewName];

            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);
            var view = childGameObject.GetComponent<UiDialogController>();
            view.transform.localPosition = Vector3.up * 10000;
            view.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback, DestroyedView);


            // Shown when nothing is current, or when the current dialog's priority is not higher
            // and its Id differs. Example: current priority 3, new 3 with another Id is shown; new
            // 2 waits; the same Id as the current always waits.
            if (_currentDialog == null || _currentDialog.PriorityLevel <= view.PriorityLevel && _currentDialog.Id != view.Id)
            {
                ShowCurrentDialog(view);
            }
            else
            {
                waitDialogs.Add(view);
            }
            view.OnShow += () => SetFadeState(view);
            // The late destroy hook updates openDialogs and moves or fades out the fade.
            view.OnDestroyedDialogLate += RemoveDialog;

            return view;
        }

        /// <summary>
        /// Only one shop at a time: returns null while one is tracked. The shop does not join
        /// openDialogs, so it takes no part in the priority queue or the fade.
        /// </summary>
        public UiShopView ShowShop(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            GameLogger.Log("ShowShop:" + viewName);
            if (_currentShopView != null)
                return null;

            var viewDescription = _stateManager.Views.ContentsView[viewName];
            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);
            var newScreenDialog = childGameObject.GetComponent<UiShopView>();
            newScreenDialog.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback);
            _currentShopView = newScreenDialog;
            return _currentShopView;
        }

        /// <summary>
        /// Same single-instance rule as ShowShop, but this one calls Show itself after InnerInit.
        /// </summary>
        public UiInventoryView ShowInventory(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            GameLogger.Log("ShowInventory:" + viewName);
            if (_currentInventoryView != null)
                return null;

            var viewDescription = _stateManager.Views.ContentsView[viewName];
            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);
            var newScreenDialog = childGameObject.GetComponent<UiInventoryView>();
            newScreenDialog.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback);
            _currentInventoryView = newScreenDialog;
            newScreenDialog.Show();
            return _currentInventoryView;
        }

        /// <summary>
        /// Not tracked: each call creates a new credits view, initialised through Init rather than
        /// InnerInit.
        /// </summary>
        public UiCreditsView ShowCredits(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            GameLogger.Log("ShowCredits:" + viewName);
            var viewDescription = _stateManager.Views.ContentsView[viewName];
            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);
            var newScreenDialog = childGameObject.GetComponent<UiCreditsView>();
            newScreenDialog.Init(_stateManager);

            return newScreenDialog;
        }

        /// <summary>
        /// Destroys any previous comic first and turns autorotation off; nothing here turns it back
        /// on. The prefab name gets "_Vertical" when the screen is not horizontal, so "X" becomes
        /// "X_Vertical".
        /// </summary>
        public UiComixController ShowComix(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null)
        {
            GameLogger.Log("ShowComix:" + viewName);

            if (_currentUiComix != null)
            {
                _currentUiComix.DestroyWindow();
            }

            ScreenInfo.EnableAutorotate(false);

            var viewDescription = _stateManager.Views.ContentsView[viewName];
            var prefabName = viewDescription.Prefab + (ScreenInfo.IsHorizontal ? string.Empty : "_Vertical");

            var asset = AssetManager.LoadAsset(prefabName, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;

            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);

            var uiComix = childGameObject.GetComponent<UiComixController>();
            uiComix.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback);
            _currentUiComix = uiComix;
            return _currentUiComix;
        }

        /// <summary>
        /// A non-null param must hold a string under "conversationId" or the log line throws. Any
        /// previous conversation is destroyed first.
        /// </summary>
        public UiConversationController ShowConversation(string viewName, Dictionary<string, object> param = null, Action onLoadingCompleteCallback = null, Action onShowAction = null)
        {
            GameLogger.Log("ShowConversation: " + (param == null ? string.Empty : (string)param["conversationId"]));

            if (_currentUiConversationController != null)
            {
                _currentUiConversationController.DestroyWindow();
            }

            var viewDescription = _stateManager.Views.ContentsView[viewName];
            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;

            var childGameObject = NGUITools.AddChild(_parent, prefabGameObject);

            var uiConversationController = childGameObject.GetComponent<UiConversationController>();
            uiConversationController.OnShowAction += onShowAction;
            _currentUiConversationController = uiConversationController;
            // The destroy callback clears the field only if it still points at this controller, so
            // a late destruction of an older one cannot clear a newer one.
            _currentUiConversationController.InnerInit(viewName, _stateManager, param, onLoadingCompleteCallback, (uiView) =>
            {
                if (_currentUiConversationController == uiView)
                {
                    _currentUiConversationController = null;
                }
            }
            );
            return _currentUiConversationController;
        }

        /// <summary>
        /// Looks up the content description by name and returns the loaded asset as a GameObject.
        /// With isAsync, AddChild ignores this return value and uses the onLoad callback instead.
        /// </summary>
        public GameObject LoadPrefab(string name, bool isAsync = false, Action<object> onLoad = null)
        {
            var viewDescription = _stateManager.Views.ContentsView[name];
            var asset = AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source,
                typeof(GameObject), (obj) =>
                {
                    if (onLoad != null) onLoad(obj);
                }, isAsync);

            var prefabGameObject = asset as GameObject;
            return prefabGameObject;
        }

        /// <summary>
        /// Cached by atlas name; failed loads are not cached, so a later call tries again.
        /// </summary>
        public UIAtlas LoadAtlas(ContentView description)
        {
            if (_cachedAtlas.ContainsKey(description.Atlas))
            {
                return _cachedAtlas[description.Atlas];
            }

            var asset = AssetManager.LoadAsset(description.Atlas, description.Path, description.Extension, description.Source,
                typeof(GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            if (prefabGameObject != null) 
            {
                var atlas = prefabGameObject.GetComponent<UIAtlas>();
                if (atlas != null)
                {
                    _cachedAtlas[description.Atlas] = atlas;
                    return atlas;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null at each missing step: unknown content name, an asset that is not a
        /// GameObject, or no SpriteAtlasController on it.
        /// </summary>
        public Sprite GetSpriteFromSpriteAtlas(string nameSprite)
        {
            if (!_stateManager.Views.ContentsView.Exist(nameSprite))
            {
                return null;
            }

            var viewDescription = _stateManager.Views.ContentsView[nameSprite];
            var asset = AssetManager.LoadAsset(viewDescription.Atlas, viewDescription.Path,
                viewDescription.Extension, viewDescription.Source,
                typeof (GameObject), (obj) => { });
            var prefabGameObject = asset as GameObject;
            if (prefabGameObject == null)
            {
                return null;
            }

            var atlasController = prefabGameObject.GetComponent<SpriteAtlasController>();
            if (atlasController == null)
            {
                return null;
            }

            return atlasController.GetSprite(viewDescription.Sprite);
        }

        /// <summary>
        /// With loadFromPool, one template per content name is kept under the inactive pool
        /// container and each call clones it; the template gets the parent's layer before cloning
        /// so the copy matches its new parent. The template's layer change stays for later calls.
        /// </summary>
        private GameObject CreateObjectFromPool(GameObject parent, string contentViewName, bool loadFromPool, GameObject prefab)
        {
            GameObject gameObject;
            if (loadFromPool)
            {
                var gameObjectFromPool = GetObjectFromPool(contentViewName, prefab);
                NGUITools.SetLayer(gameObjectFromPool, parent.layer);
                gameObject = NGUITools.AddChild(parent, gameObjectFromPool);
            }
            else
            {
                gameObject = NGUITools.AddChild(parent, prefab);
            }
            return gameObject;
        }

        /// <summary>
        /// The async path always returns null and delivers the object through onLoad; the sync path
        /// returns the object, or null when the prefab cannot be loaded.
        /// </summary>
        public GameObject AddChild(GameObject parent, string contentViewName, bool loadFromPool = false, bool isAsync = false, Action<GameObject> onLoad = null)
        {
            if (isAsync)
            {
                LoadPrefab(contentViewName, isAsync, (obj) =>
                {
                    var prefab = obj as GameObject;
                    var gameObject = CreateObjectFromPool(parent, contentViewName, loadFromPool, prefab);
                    if (onLoad != null) onLoad(gameObject);
                });
            }
            else
            {
                var prefab = LoadPrefab(contentViewName, isAsync, null);
                if (prefab == null)
                    return null;
                var gameObject = CreateObjectFromPool(parent, contentViewName, loadFromPool, prefab);
                return gameObject;
            }
            return null;
        }

        /// <summary>
        /// Tooltips go to the shared tooltip panel, except targets on the "UITavern" layer, which
        /// use the open tavern dialog's own panel. They are cloned from the pool, so the first
        /// tooltip builds the template.
        /// </summary>
        public UiAnimatedTooltip LoadTooltip(Transform targetTransform, BoxCollider collider, TooltipOrientation tipOrientation)
        {
            var tooltipPanel = _tooltipPanel;

            if (targetTransform.gameObject.layer == LayerMask.NameToLayer("UITavern"))
            {
                var uiTavernDialog = openDialogs.Find(item => item.Id == "UITavern");
                if (uiTavernDialog != null)
                {
                    tooltipPanel = (uiTavernDialog as UiTavernController).TooltipPanel;
                }
            }

            var gameObject = _stateManager.Display.AddChild(tooltipPanel, "UiTooltipView", true);
            var tooltip = gameObject.GetComponent<UiAnimatedTooltip>();
            tooltip.Init(targetTransform, collider, tipOrientation);

            return tooltip;
        }

        /// <summary>
        /// Отчищает пул игровых объектов
        /// </summary>
        public void ClearPool()
        {
            foreach (var go in _poolGameObjectsDictionary)
            {
                UnityEngine.Object.Destroy(go.Value);
            }
            _poolGameObjectsDictionary.Clear();
        }

        /// <summary>
        /// Добавляет новый игровой объект в пул
        /// </summary>
        public GameObject AddObjectToPool(string key, GameObject prefab)
        {
            _poolGameObjectsDictionary[key] = NGUITools.AddChild(_poolGameObject, prefab);
            _poolGameObjectsDictionary[key].name = prefab.name;
            return _poolGameObjectsDictionary[key];
        }

        /// <summary>
        /// Возвращает игровой объект из пула и если его нет , то создает
        /// </summary>
        public GameObject GetObjectFromPool(string key, GameObject prefab)
        {
            if (_poolGameObjectsDictionary.ContainsKey(key))
            {
                return _poolGameObjectsDictionary[key];
            }
            return AddObjectToPool(key, prefab);
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that changes it changes which dialogs
        /// this class treats as open.
        /// </summary>
        public List<UiDialogController> GetOpenDialogs()
        {
            return openDialogs;
        }

        /// <summary>
        /// After removal the fade follows the new top dialog; when none are left, the closed dialog
        /// is passed in, and SetFadeState only fades out in that case.
        /// </summary>
        private void RemoveDialog(UiDialogController dialog)
        {
            openDialogs.Remove(dialog);
            SetFadeState(openDialogs.Count > 0 ? openDialogs[openDialogs.Count - 1] : dialog);
        }

        /// <summary>
        /// With no open dialogs, fades the black sprite from 1 to 0 over 0.15 s and hides it when
        /// done. Otherwise, fades in only if the sprite is hidden, then moves the fade to the
        /// dialog's layer and 30 depth below its panel with the same sorting order. Example: a
        /// dialog panel at depth 100 puts the fade at 70.
        /// </summary>
        public void SetFadeState(UiDialogController dialog)
        {
            UIPanel panelFade = Fade.GetComponent<UIPanel>();

            var fadeSprite = Fade.GetComponentInChildren<UISprite>();

            if (openDialogs.Count == 0)
            {
                var tweenAlpha = Fade.GetComponent<TweenAlpha>() ?? Fade.AddComponent<TweenAlpha>();

                tweenAlpha.from = 1;
                tweenAlpha.to = 0;
                tweenAlpha.duration = 0.15f;
                tweenAlpha.SetOnFinished(() => { fadeSprite.enabled = false; } );

                tweenAlpha.ResetToBeginning();
                tweenAlpha.PlayForward();
            }
            else
            {
                if (!fadeSprite.enabled)
                {
                    fadeSprite.enabled = true;
                    var tweenAlpha = Fade.GetComponent<TweenAlpha>() ?? Fade.AddComponent<TweenAlpha>();

                    // Clears the pending hide from an earlier fade-out, which would otherwise
                    // switch the sprite off once this fade-in finishes.
                    tweenAlpha.onFinished.Clear();
                    tweenAlpha.from = 0;
                    tweenAlpha.to = 1;
                    tweenAlpha.duration = 0.15f;

                    tweenAlpha.ResetToBeginning();
                    tweenAlpha.PlayForward();
                }

                //для вау-факторного окошка с другим лейаутом, если информация в нем критически важная и ее нужно блюдить всегда сверху
                var targetLayer = dialog.Panel != null && dialog.Id != "UITavern" ? dialog.Panel.gameObject.layer : dialog.gameObject.layer;
                NGUITools.SetLayer(Fade, targetLayer);

                panelFade.sortingOrder = dialog.Panel.sortingOrder;
                panelFade.depth = dialog.Panel.depth - 30;
            }
        }

        /// <summary>
        /// Removes the "Main" pool and the orientation handler; no scene objects are destroyed
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (PrefabPool.Instance != null)
                PrefabPool.Instance.RemoveItemPool("Main");
            if (ScreenInfo.OnOrientationChange != null)
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
        }
    }
}
