/*
 * Shows an error notice that switches between two views: a localized message for the user with a
 * support button, and the raw error text from the "text" dialog parameter with a copy button. Init
 * builds a copy/support button and a restart button from prefabs inside their placers, selects the
 * user view, and UpdateStyle then routes to SetToUser or SetToSupport according to _isUserView.
 * Tapping the switch collider flips that flag. The main button either opens the support link or
 * copies the label text. Hiding the dialog resets the factory manager and loads scene 0, so
 * closing it restarts the game.
 */
namespace Assets.game.views.Dialogs
{
    using assets.framework.core.factories;
    using Assets.game.views.Buttons;
    using Assets.game.Components;
    using UnityEngine;

    /// <summary>
    /// Кастомный диалог отображения нотификации об ошибке. На данный момент имеет две вариации: сообщение для пользователя и ссылка на тех. поддержку.
    /// </summary>
    public class UIMessageBoxDialog : UiDialogController
    {
        #region UI-objects

        /// <summary>
        /// Label, отображающий текст сообщения
        /// </summary>
        public UILabel TextLabel;

        /// <summary>
        /// "Плейсер" для кнопки копирования
        /// </summary>
        public GameObject CopyButtonPlacer;

        /// <summary>
        /// "Плейсер" для кнопки перезапуска
        /// </summary>
        public GameObject RestartButtonPlacer;

        /// <summary>
        /// Коллайдер, по которому происходит переключение между вариациями сообщения
        /// </summary>
        public GameObject SwitchCollider;

        #endregion

        /// <summary>
        /// The copy/support button, kept because its caption is rewritten on every view switch; the
        /// restart button is not stored because its caption never changes.
        /// </summary>
        private UiButtonTextController _button;
        /// <summary>
        /// Guards SetToUser and SetToSupport: both do nothing until Init sets this, and again after
        /// OnDestroyed clears it.
        /// </summary>
        private bool _isInited;
        /// <summary>
        /// True shows the localized user message, false shows the raw error text.
        /// </summary>
        private bool _isUserView;
        /// <summary>
        /// Used only as a clipboard helper by OnButtonClick.
        /// </summary>
        private readonly TextEditor _textEditor = new TextEditor();

        /// <summary>
        /// Инициализация при открытии диалога
        /// </summary>
        protected override void Init()
        {
            base.Init();
            HideAnimation = string.Empty;
            DialogBackground.TitleLabel.text = Localization.Get("ui-warning");
            // Must run before UpdateStyle, because InitButtons assigns _button, whose caption the
            // style methods set.
            InitButtons();

            // Both flags are set before UpdateStyle; without _isInited, SetToUser would return
            // early and leave the label empty.
            _isUserView = true;
            _isInited = true;

            UpdateStyle();
        }

        /// <summary>
        /// Переключение в вариацию "для пользователя"
        /// </summary>
        private void SetToUser()
        {
            if (!_isInited) return;

            if (TextLabel != null)
            {
                TextLabel.text = Localization.Get("ui-error_support");
                // Each variant sets its own font size (42 here, 28 for the raw text), so switching
                // always restores the right size.
                TextLabel.fontSize = 42;
            }
            if (_button != null) _button.TextLabel.text = Localization.Get("ui-settings-support");
        }

        /// <summary>
        /// Переключение в вариацию "для тех. поддержки"
        /// </summary>
        private void SetToSupport()
        {
            if (!_isInited) return;

            if (TextLabel != null)
            {
                // The raw error text passed to the dialog under the "text" key.
                TextLabel.text = GetParam<string>("text");
                TextLabel.fontSize = 28;
            }
            if (_button != null) _button.TextLabel.text = Localization.Get("ui-copy");
        }

        /// <summary>
        /// Иницилизация кнопок
        /// </summary>
        private void InitButtons()
        {
            ButtonPlacer placer = CopyButtonPlacer.GetComponent<ButtonPlacer>();
            // The prefab name is built from the placer's settings as "button_<size>_<type>".
            GameObject prefab = StateManager.Display.LoadPrefab("button_" + placer.ButtonSize + "_" + placer.ButtonType, false);
            GameObject instance = NGUITools.AddChild(CopyButtonPlacer, prefab);
            _button = instance.GetComponent<UiButtonTextController>();
            _button.Init(StateManager, placer);
            UIEventListener.Get(instance).onClickCustom += OnButtonClick;

            placer = RestartButtonPlacer.GetComponent<ButtonPlacer>();
            prefab = StateManager.Display.LoadPrefab("button_" + placer.ButtonSize + "_" + placer.ButtonType, false);
            instance = NGUITools.AddChild(RestartButtonPlacer, prefab);
            UiButtonTextController button = instance.GetComponent<UiButtonTextController>();
            button.Init(StateManager, placer);
            button.TextLabel.text = Localization.Get("ui-restart");
            // The restart button uses the base close handler; the reset and scene reload happen in
            // OnHide.
            UIEventListener.Get(instance).onClickCustom += OnCloseClicked;

            UIEventListener.Get(SwitchCollider).onClickCustom += OnSwitchColliderClick;
        }

        private void OnSwitchColliderClick(GameObject go)
        {
            // The switch collider only toggles the view; it opens no link and copies nothing.
            _isUserView = !_isUserView;
            UpdateStyle();
        }

        /// <summary>
        /// Отображение кастомных элементов соответствующей вариации
        /// </summary>
        private void UpdateStyle()
        {
            if (_isUserView)
            {
                SetToUser();
            }
            else
            {
                SetToSupport();
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки
        /// </summary>
        /// <param name="go">Объект кнопки</param>
        public void OnButtonClick(GameObject go)
        {
            // First press in the user view switches to the raw-text view and opens the support
            // link; later presses, now in the raw-text view, copy the text.
            if (_isUserView)
            {
                _isUserView = false;
                UpdateStyle();

                // In web player and WebGL builds, the link is opened through window.open in the
                // hosting page; other platforms use Application.OpenURL.
                if (Application.platform == RuntimePlatform.OSXWebPlayer
                    || Application.platform == RuntimePlatform.WindowsWebPlayer
                    || Application.platform == RuntimePlatform.WebGLPlayer
                )
                {
                    Application.ExternalEval("window.open('" + Localization.Get("ui-url_support") + "')");
                }
                else
                {
                    Application.OpenURL(Localization.Get("ui-url_support"));
                }
            }
            else
            {
                // Select-all and copy on a TextEditor put the label's current text on the system
                // clipboard.
                _textEditor.content = new GUIContent(TextLabel.text);
                _textEditor.SelectAll();
                _textEditor.Copy();
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            // Makes any later call to the style methods a no-op once the dialog is destroyed.
            _isInited = false;
        }

        /// <summary>
        /// Any hide resets the factory manager and loads scene index 0, so the dialog ends in a
        /// full restart.
        /// </summary>
        protected override void OnHide() {
			FactoryManager.ResetInstance ();
			Application.LoadLevel (0);
		}
    }
}
