/*
 * Loads and displays user avatars in two ways. UiAvatarView requests an image through the
 * display's URL loader, spins a tween while waiting and then sizes the result, falling back to a
 * default texture on error or on a tiny image. UiBaseAvatarView asks the user registry for a user,
 * downloads the photo with WWW in a coroutine, places it in a centered square with a soft circular
 * edge and shows it as a sprite. Each view destroys the textures it created when it is destroyed,
 * and the second also plays phrase animations.
 */
namespace Assets.game.views.Widgets
{
    using Assets.game.logger;
    using Assets.game.match3.model;
    using Assets.game.stateManager;
    using Assets.game.views.Field;
    using UnityEngine;
    using System;

    public class UiAvatarView : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of each load callback that finds the view alive, even if no image
        /// could be shown; the error path does not raise it.
        /// </summary>
        public Action OnAvatarLoad;

        public UITexture Avatar;
        public UISprite ProgressSprite;
        public Texture2D DefaultAvatar;
        public Material ByCircelMaterial;

        private int _width;
        private int _height;

        private Texture2D _textureAvatar;

        private StateManager _stateManager;

        private bool _isPixelPerfect;

        /// <summary>
        /// Scale for pixel-perfect sizes; each Load sets it.
        /// </summary>
        private float _sdScale = 1f;

        public void Init(StateManager stateManager, int width = 64, int height = 64, bool byCircle = false, int scale = 64, bool isPixelPerfect = false)
        {
            this._stateManager = stateManager;
            this._width = width;
            this._height = height;
            this._isPixelPerfect = isPixelPerfect;

            // The spinner turns from 360 to 0 degrees about z every 2 seconds and loops.
            var rotationTween = this.ProgressSprite.gameObject.AddComponent<TweenRotation>();
            rotationTween.to = Vector3.zero;
            rotationTween.from = new Vector3(0, 0, 360f);
            rotationTween.duration = 2f;
            rotationTween.style = UITweener.Style.Loop;
            rotationTween.ResetToBeginning();
            rotationTween.PlayForward();

            this.ProgressSprite.gameObject.SetActive(true);
            this.Avatar.enabled = false;

            // The circle material replaces the widget's material; otherwise the existing material
            // stays.
            if (byCircle)
            {
                this.Avatar.material = this.ByCircelMaterial;
            }
        }

        public void Load(string url, float sdScale = 1f)
        {
            _sdScale = sdScale;

            // Without Init the state manager is null and Load does nothing, leaving the spinner
            // shown.
            if (_stateManager != null)
            {
                _stateManager.Display.LoadImageByUrl(url, OnComplete, OnError);
            }
        }

        private void OnComplete(Texture2D texture)
        {
            // Если после загрузки аватар уже не нужен
            if (this == null || this.gameObject == null || this.ProgressSprite == null || this.ProgressSprite.gameObject == null || this.Avatar == null)
            {
                // Unity compares destroyed objects equal to null, so a view destroyed during
                // loading lands here and the new texture is destroyed instead of being kept.
                UnityEngine.Object.Destroy(texture);

                if (_textureAvatar != null)
                {
                    UnityEngine.Object.Destroy(_textureAvatar);
                }

                return;
            }

            this.ProgressSprite.gameObject.SetActive(false);

            // Images of 8 pixels or less on either side count as failed loads and fall back to the
            // default.
            if (texture != null && texture.height > 8 && texture.width > 8)
            {
                texture.wrapMode = TextureWrapMode.Clamp;
                _textureAvatar = texture;

                // Используем UITexture
                this.Avatar.mainTexture = this._textureAvatar;
                // Pixel-perfect size is the texture size times sdScale, truncated: 128 by 96 at
                // 0.5 gives 64 by 48. Otherwise the size from Init is used.
                this.Avatar.width = this._isPixelPerfect ? (int) (this._textureAvatar.width * _sdScale) : this._width;
                this.Avatar.height = this._isPixelPerfect ? (int) (this._textureAvatar.height * _sdScale) : this._height;
                this.Avatar.pivot = UIWidget.Pivot.Center;

                this.Avatar.enabled = true;
            }
            else if (this.DefaultAvatar != null)
            {
                SetDefaultAvatar();
            }

            if (OnAvatarLoad != null)
            {
                OnAvatarLoad();
            }
        }

        private void OnError(string obj)
        {
            try
            {
                // Same liveness guard as OnComplete; any exception while resetting is logged and
                // swallowed.
                if (this.gameObject == null || this.ProgressSprite == null || this.ProgressSprite.gameObject == null || this.Avatar == null)
                {
                    return;
                }

                this.ProgressSprite.gameObject.SetActive(false);

                if (this.DefaultAvatar != null)
                {
                    SetDefaultAvatar();
                }
            }
            catch (Exception ex)
            {
                GameLogger.Log("error = " + ex.Message);
            }
        }

        private void SetDefaultAvatar()
        {
            // Используем UITexture
            this.Avatar.mainTexture = this.DefaultAvatar;
            this.Avatar.width = this._width;
            this.Avatar.height = this._height;
            this.Avatar.pivot = UIWidget.Pivot.Center;

            this.Avatar.enabled = true;
        }

        private void OnDestroy()
        {
            // Only the downloaded texture is destroyed; DefaultAvatar is only referenced and is
            // left alone.
            if (this._textureAvatar != null)
            {
                Destroy(this._textureAvatar);
            }

            this._textureAvatar = null;
            this._stateManager = null;
            this.OnAvatarLoad = null;
        }
    }

    public class UiBaseAvatarView : MonoBehaviour
    {
        public Animator animator;

        public UISprite Background;
        public UI2DSprite Avatar;
        public UISprite ProgressSprite;

        public UILabel SendedPhraseLabel;

        protected Match3Map _map;

        protected StateManager _stateManager;

        protected int _width;
        protected int _height;

        protected FieldView _field;

        private Texture2D _cutAvatarTexture;
        private Sprite _avatarSprite;

        private void Awake()
        {
            if (Avatar != null)
            {
                Avatar.enabled = false;
            }
        }

        public virtual void Init(StateManager stateManager, FieldView field, string userId, int width = 50, int height = 50)
        {
            _field = field;
            _map = _field.Model;

            _stateManager = stateManager;
            _width = width;
            _height = height;

            // OnUserLoaded is the callback; a null user leaves the avatar hidden.
            _stateManager.AllUsers.Get(userId, OnUserLoaded);
        }

        protected virtual void OnUserLoaded(Assets.framework.models.social_connect.SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }

            StartCoroutine(Load(socialConnect.SocialInfo.PhotUrl));
        }

        System.Collections.IEnumerator Load(string url)
        {
            ProgressSprite.enabled = true;
            Sprite textureAvatar = new Sprite();

            WWW www = new WWW(url);

            Vector3 axis = new Vector3(0, 0, 1);

            float angle = 0;
            // Turns the progress sprite by hand at 360 degrees per second while the download runs;
            // the angle wraps to stay within one turn, so -365 becomes -5.
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
                angle -= Time.deltaTime * 360f;
                if (angle < -360f)
                {
                    angle += 360f;
                }

                ProgressSprite.transform.localRotation = Quaternion.AngleAxis(angle, axis);
            }

            ProgressSprite.enabled = false;

            var texture = www.texture;
            // The sprite rect covers the whole square, whose side is the longer image side,
            // matching CutByCircle's output.
            int maxSize = texture.width <= texture.height ? texture.height : texture.width;
            Texture2D cutTexture = CutByCircle(texture);
            Destroy(texture);
            www.Dispose();
            textureAvatar = Sprite.Create(cutTexture, new Rect(0, 0, maxSize, maxSize), new Vector2(0.5f, 0.5f));
            // The previous sprite and texture are freed only once the new pair is ready.
            ReleaseAvatarAssets();
            _cutAvatarTexture = cutTexture;
            _avatarSprite = textureAvatar;
            Avatar.sprite2D = textureAvatar;
            Avatar.width = _width;
            Avatar.height = _height;

            Avatar.enabled = true;
        }

        private void ReleaseAvatarAssets()
        {
            if (_avatarSprite != null)
            {
                Destroy(_avatarSprite);
            }
            if (_cutAvatarTexture != null)
            {
                Destroy(_cutAvatarTexture);
            }
            _avatarSprite = null;
            _cutAvatarTexture = null;
        }

        private Texture2D CutByCircle(Texture2D texture)
        {
            // The square takes the longer side, and the image is centered along the shorter one:
            // 200 by 100 becomes 200 by 200 with rows 50 through 149 filled.
            int maxSize = texture.width <= texture.height ? texture.height : texture.width;
            Texture2D resultTexture = new Texture2D(maxSize, maxSize, TextureFormat.RGBA32, false);
            Color[] texColors = texture.GetPixels();
            if (texture.width > texture.height)
            {
                int delta = (texture.width - texture.height) / 2;
                resultTexture.SetPixels(0, delta, texture.width, texture.height, texColors);
            }
            else
            {
                int delta = (texture.height - texture.width) / 2;
                resultTexture.SetPixels(delta, 0, texture.width, texture.height, texColors);
            }
            resultTexture.Apply();

            // Masks a circle of radius r, half the side by integer division. A distance of r or
            // more becomes fully transparent, from r-1 up to r gets alpha 0.3, from r-2 up to r-1
            // gets 0.7, and closer pixels keep their alpha. Example: side 200 gives r 100, and a
            // pixel 99.5 away gets 0.3.
            for (int i = 0; i < resultTexture.width; i++)
            {
                for (int j = 0; j < resultTexture.height; j++)
                {
                    Vector2 centerDelta = new Vector2(resultTexture.width / 2 - i, resultTexture.height / 2 - j);
                    if (centerDelta.magnitude >= resultTexture.width / 2)
                    {
                        Color pixel = resultTexture.GetPixel(i, j);
                        pixel.a = 0f;
                        resultTexture.SetPixel(i, j, pixel);
                    }
                    else
                        if (centerDelta.magnitude < resultTexture.width / 2 && centerDelta.magnitude >= resultTexture.width / 2 - 1)
                        {
                            Color pixel = resultTexture.GetPixel(i, j);
                            pixel.a = 0.3f;
                            resultTexture.SetPixel(i, j, pixel);
                        }
                        else
                            if (centerDelta.magnitude < resultTexture.width / 2 - 1 && centerDelta.magnitude >= resultTexture.width / 2 - 2)
                            {
                                Color pixel = resultTexture.GetPixel(i, j);
                                pixel.a = 0.7f;
                                resultTexture.SetPixel(i, j, pixel);
                            }
                }
            }
            // Applies the alpha changes so the sprite shows the masked pixels.
            resultTexture.Apply();
            return resultTexture;
        }

        public virtual void SendPhrase(string phraseId)
        {
            SendedPhraseLabel.text = _stateManager.Views.PhrasesView[phraseId].Phrase;

            int trigger = Animator.StringToHash("SendPhrase");
            animator.SetTrigger(trigger);

            // phraseId must parse as an int, or int.Parse throws after the label and animation are
            // already set but before the phrase is logged.
            _map.AddActionInGameLog("phrase", new[] { int.Parse(phraseId) });
        }

        /// <summary>
        /// Hook for subclasses, run from OnDestroy after the avatar assets are released.
        /// </summary>
        protected virtual void OnDestroyed()
        {
        }

        private void OnDestroy()
        {
            // Stopping the download coroutine first keeps it from assigning a sprite after the
            // assets are released.
            StopAllCoroutines();
            ReleaseAvatarAssets();
            OnDestroyed();
        }
    }
}
