/*
 * Shows an avatar sprite scaled to a requested size. The default texture appears at once, then the
 * image at the url is downloaded while a progress sprite spins. The download replaces the default
 * only when it returns a texture larger than 8 by 8 pixels; otherwise the default is shown again
 * and any error is logged. The downloaded image can be cut into a circle with a soft two-pixel
 * rim.
 */
using System.Collections;
using Assets.game.logger;
using Facebook.Unity;
using UnityEngine;

using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using Assets.game.stateManager;
using Assets.game.views.Widgets;

namespace Assets.game.views.Widgets
{
    public class UiMapAvatarView : MonoBehaviour
    {
        public SpriteRenderer Background;
        public SpriteRenderer Avatar;
        public SpriteRenderer ProgressSprite;
        public Texture2D DefaultAvatar;

        /// <summary>
        /// Target size: sprites are created at 1 pixel per unit, so scale = target / texture size.
        /// Example: a 200x100 texture with 50x50 gives scale 0.25 by 0.5.
        /// </summary>
        private int _width, _height;
        private bool _byCircle;

        void Awake()
        {
            // The avatar stays hidden until Init or Load assigns a sprite.
            Avatar.enabled = false;
        }

        public void Init(string url, int width = 50, int height = 50, bool byCircle = false, bool backVisible = true)
        {
            _width = width;
            _height = height;
            _byCircle = byCircle;

            Background.enabled = backVisible;

            if (DefaultAvatar != null)
            {
                // The sprite pivot is centred, so scaling keeps the avatar centred on its
                // transform.
                var textureAvatar = Sprite.Create(DefaultAvatar, new Rect(0, 0, DefaultAvatar.width, DefaultAvatar.height), new Vector2(0.5f, 0.5f), 1f);

                Avatar.sprite = textureAvatar;
                Avatar.transform.localScale = Vector3.one;
                Avatar.enabled = true;

                var scaleX = (float)_width / DefaultAvatar.width;
                var scaleY = (float)_height / DefaultAvatar.height;
                Avatar.transform.localScale = new Vector3(scaleX, scaleY);
            }

            StartCoroutine(Load(url));
        }

        IEnumerator Load(string url)
        {
            ProgressSprite.enabled = true;

            var textureAvatar = new Sprite();
            var www = new WWW(url);

            var axis = new Vector3(0, 0, 1);
            var angle = 0f;

            // Each frame the spinner turns by 360 degrees per second about the z axis. Wrapping
            // after it passes -360 keeps the angle between -360 and 0.
            while (!www.isDone)
            {
                yield return new WaitForEndOfFrame();
                angle -= Time.deltaTime*360;
                if (angle < -360)
                {
                    angle += 360;
                }
                ProgressSprite.transform.localRotation = Quaternion.AngleAxis(angle, axis);
            }

            ProgressSprite.enabled = false;

            // Only a non-empty, error-free download with a texture larger than 8 pixels on both
            // sides is used; anything else falls through to the default avatar.
            if (www.bytesDownloaded > 0 && string.IsNullOrEmpty(www.error) && www.texture != null && www.texture.height > 8 && www.texture.width > 8)
            {
                var texture = www.texture;

                if (_byCircle)
                {
                    textureAvatar = Sprite.Create(CutByCircle(texture), new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
                }
                else
                {
                    textureAvatar = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
                }

                Avatar.sprite = textureAvatar;

                var scaleX = (float)_width / texture.width;
                var scaleY = (float)_height / texture.height;

                Avatar.transform.localScale = new Vector3(scaleX, scaleY);
                Avatar.enabled = true;
            }
            else if (DefaultAvatar != null)
            {
                 textureAvatar = Sprite.Create(DefaultAvatar, new Rect(0, 0, DefaultAvatar.width, DefaultAvatar.height), new Vector2(0.5f, 0.5f), 1f);

                Avatar.sprite = textureAvatar;
                Avatar.transform.localScale = Vector3.one;
                Avatar.enabled = true;

               var scaleX = (float)_width / DefaultAvatar.width;
               var scaleY = (float)_height / DefaultAvatar.height;
                Avatar.transform.localScale = new Vector3(scaleX, scaleY);

                // The error is logged only on the fallback path, and only when a default avatar
                // exists.
                if (!string.IsNullOrEmpty(www.error))
                {
                   GameLogger.Log(www.error);
                }
            }

            yield break;
        }

        /// <summary>
        /// Pads the image into a square of its longer side, centred along the shorter axis. It then
        /// makes every pixel at or beyond the inscribed radius transparent, sets alpha 0.3 on the
        /// one-pixel ring just inside, and alpha 0.7 on the next ring. Example: a 100x60 texture
        /// becomes 100x100 with the image placed 20 rows up and a radius of 50. A pixel 49.5 from
        /// the centre gets 0.3, one at 48.5 gets 0.7, and one under 48 keeps its alpha.
        /// </summary>
        private Texture2D CutByCircle(Texture2D texture)
        {
            var size = texture.width <= texture.height ? texture.height : texture.width;
            var resultTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = texture.GetPixels();
            if (texture.width > texture.height)
            {
                var offset = (texture.width - texture.height) / 2;
                resultTexture.SetPixels(0, offset, texture.width, texture.height, pixels);
            }
            else
            {
                var offset = (texture.height - texture.width) / 2;
                resultTexture.SetPixels(offset, 0, texture.width, texture.height, pixels);
            }
            resultTexture.Apply();
            for (var x = 0; x < resultTexture.width; x++)
            {
                for (var y = 0; y < resultTexture.height; y++)
                {
                    // Distance is measured from the pixel's index to the square's centre at size /
                    // 2.
                    var vect = new Vector2(resultTexture.width / 2.0f - x, resultTexture.height / 2.0f - y);
                    if (vect.magnitude >= (resultTexture.width / 2.0f))
                    {
                        var pixel = resultTexture.GetPixel(x, y);
                        pixel.a = 0;
                        resultTexture.SetPixel(x, y, pixel);
                    }
                    else if (vect.magnitude < (resultTexture.width/2.0f) && vect.magnitude >= (resultTexture.width / 2.0f - 1))
                    {
                        var pixel = resultTexture.GetPixel(x, y);
                        pixel.a = 0.3f;
                        resultTexture.SetPixel(x, y, pixel);
                    }
                    else if (vect.magnitude < (resultTexture.width / 2.0f - 1) && vect.magnitude >= (resultTexture.width / 2.0f - 2))
                    {
                        var pixel = resultTexture.GetPixel(x, y);
                        pixel.a = 0.7f;
                        resultTexture.SetPixel(x, y, pixel);
                    }
                }
            }
            resultTexture.Apply();
            return resultTexture;
        }

    }
}
