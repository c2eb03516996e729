/*
 * Drives a loading screen made of a progress bar, percentage text and a rotating localized advice
 * line. Progress has two phases. Until IncInitedProgress has been counted seven times, the bar
 * follows those steps up to 95%. After that, the last 5% follows the average Progress of the asset
 * sources registered by AddBundle. Adding the first bundle shows the screen, and removing the last
 * one hides it unless ShowLoader has pinned it. Hide ends in OnFinishedAnimationOut, which turns
 * the panel off and runs the OnFinishedAnimationOutAction callback.
 */
using System;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.game;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.preloader
{
    public class BundlesLoader : MonoBehaviour
    {
        /// <summary>
        /// Number of IncInitedProgress calls that ends the first phase; being a float, the division
        /// in Update is floating-point.
        /// </summary>
        private const float _initCount = 7;
        public GameObject Panel;
        public TextMesh Percent, PercentShadow;
        public UI2DSprite LogoSprite, BackgroundSprite;
        public UILabel AdviceLabel;
        public UISprite AdviceBackground;
        public GameObject AdviceObject;
        public UIWidget AdviceBackgroundWidget;
        public Vector2 AdviceBackgroundHorizontalSize, AdviceBackgroundVerticalSize;
        public ProgressBarLoader ProgressBarMain, ProgressBarBackground;
        public Action OnFinishedAnimationOutAction;

        private StateManager _stateManager;
        /// <summary>
        /// Set by ShowLoader and cleared by HideLoader; while true, emptying the bundle list in
        /// RemoveBundle does not hide the screen.
        /// </summary>
        private bool _isShowLoader;
        private bool _startLoadAnimation;
        private bool _isInitializedAllREquest;
        private float _initProgress;
        private float _progressResult;
        private Timer _timer;
        /// <summary>
        /// Guards the one-time bar and text setup shared by Awake and Init, so whichever runs first
        /// does it.
        /// </summary>
        private bool _isInited;
        private readonly List<string> _loadingBundles = new List<string>();
        /// <summary>
        /// AddBundle appends a source on every call, even for a name already listed, so a repeated
        /// bundle counts more than once in the average; the list is cleared only when the last
        /// bundle is removed.
        /// </summary>
        private readonly List<AssetSource> _sourcesProgress = new List<AssetSource>();

        public bool IsShow { get; private set; }
        public bool IsCustomShow { get; private set; }
        public float CurrentProgress { get; private set; }

        private void Awake()
        {
            // Runs before AdviceUpdate because GetRandomText returns localized text.
            CheckCurrentLanguage();
            if (!_isInited)
            {
                _isInited = true;

                ProgressBarMain.Init();
                ProgressBarMain.SetFillAmount(0);
                ProgressBarBackground.Init();
                ProgressBarBackground.SetFillAmount(1);

                AdviceUpdate();
                Percent.text = "0%";
                PercentShadow.text = Percent.text;
            }
            // Reactivated on every Awake, even when setup was already done by Init.
            Panel.SetActive(true);
        }

        private void Start()
        {
            ScreenInfo.OnOrientationChange += OnResolutionChange;
            // Applies the current layout at once, since the event only fires on later changes.
            OnResolutionChange();
        }

        private void OnDestroy()
        {
            ScreenInfo.OnOrientationChange -= OnResolutionChange;
        }

        private void OnResolutionChange()
        {
            Vector2 pixels = ScreenInfo.GetPixelScreenSizes();
            if (ScreenInfo.IsHorizontal)
            {
                // The label is 60 narrower and 10 shorter than its background, leaving padding
                // inside it.
                AdviceLabel.SetDimensions((int)AdviceBackgroundHorizontalSize.x - 60, (int)AdviceBackgroundHorizontalSize.y - 10);
                AdviceBackground.SetDimensions((int)AdviceBackgroundHorizontalSize.x, (int)AdviceBackgroundHorizontalSize.y);
                BackgroundSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                BackgroundSprite.width = (int)(pixels.x + 10);
                float offset = BackgroundSprite.height - pixels.y;
                // The height follows from the width, so the sprite is shifted by half its
                // overflow; e.g. height 1200 on a 1080 screen gives offset 120 and y = -55.
                BackgroundSprite.transform.localPosition = new Vector3(0, -offset / 2 + 5);
                LogoSprite.GetComponent<UIWidget>().pivot = UIWidget.Pivot.TopRight;
                // Positions are relative to the screen centre, so with a top-right pivot the logo
                // sits 100 px left of the right edge and 60 px below the top.
                LogoSprite.transform.localPosition = new Vector3(pixels.x / 2 - 100, pixels.y / 2 - 60);
            }
            else
            {
                AdviceLabel.SetDimensions((int)AdviceBackgroundVerticalSize.x - 60, (int)AdviceBackgroundVerticalSize.y - 10);
                AdviceBackground.SetDimensions((int)AdviceBackgroundVerticalSize.x, (int)AdviceBackgroundVerticalSize.y);
                BackgroundSprite.transform.localPosition = new Vector3(130, 0);
                BackgroundSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                BackgroundSprite.height = (int)(pixels.y + 10);
                LogoSprite.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Center;
                // On a 1920 px tall screen this gives y = -510, which places the logo 450 px above
                // the bottom edge.
                LogoSprite.transform.localPosition = new Vector3(0, -(pixels.y / 2 - 450));
           }
        }

        private void CheckCurrentLanguage()
        {
            // Falls back to the first known language; the loop below assumes the list is not
            // empty.
            string lang = Localization.knownLanguages[0];

            List<string> languages = new List<string>(Localization.knownLanguages);
            string currentLang = Application.systemLanguage.ToString().ToLower();

            foreach (string lng in languages)
            {
                // Case-insensitive match of a known language against the system language enum
                // name, e.g. "English".
                if (lng.ToLower() == currentLang)
                {
                    lang = lng;
                    break;
                }
            }

            Localization.language = lang.ToUpper();
        }

        public void IncInitedProgress()
        {
            // Extra calls after the threshold is reached are ignored, so the counter stops at
            // seven.
            if (_isInitializedAllREquest)
            {
                return;
            }

            _initProgress++;
            if (_initProgress >= _initCount)
            {
                _isInitializedAllREquest = true;
            }
        }

        public void Init(StateManager stateManager, bool isCustomShow = false)
        {
            _stateManager = stateManager;

            if (!_isInited)
            {
                _isInited = true;

                ProgressBarMain.Init();
                ProgressBarMain.SetFillAmount(0);
                ProgressBarBackground.Init();
                ProgressBarBackground.SetFillAmount(1);

                Percent.text = "0%";
                PercentShadow.text = Percent.text;
            }

            // A custom show hides the panel before Show runs, so Show only marks the loader as
            // shown.
            SetCustomShow(isCustomShow);

            Show();
        }

        public void SetCustomShow(bool isActive)
        {
            IsCustomShow = isActive;
            // Passing false does not reactivate the panel; that happens on the next non-custom
            // Show.
            if (IsCustomShow)
            {
                Panel.SetActive(false);
            }
        }

        public void StartAll()
        {
            _startLoadAnimation = true;
            if (IsShow)
            {
                ShowAnimation();
            }
        }

        private void Update()
        {
            float current = 0;
            foreach (AssetSource source in _sourcesProgress)
            {
                current += source.Progress;
            }
            // With no registered sources the second phase counts as complete, so the bar reaches
            // 100%.
            if (_sourcesProgress.Count == 0)
            {
                current = 1;
            }
            else
            {
                current /= _sourcesProgress.Count;
            }

            // Example: three init steps give 0.95*3/7 ≈ 0.407; once init is complete, two sources
            // at 0.2 and 0.6 average 0.4 and give 0.4*0.05+0.95 = 0.97.
            CurrentProgress = _isInitializedAllREquest ? current * 0.05f + 0.95f: Mathf.Min(0.95f * _initProgress / _initCount, 0.95f);

            // The bar eases toward rises of more than 1% at a rate of 5*deltaTime; smaller changes
            // and any drop are applied at once.
            if (CurrentProgress - _progressResult > 0.01f)
            {
                _progressResult = Mathf.Lerp(_progressResult, CurrentProgress, Time.deltaTime * 5f);
            }
            else
            {
                _progressResult = CurrentProgress;
            }

            ProgressBarMain.SetFillAmount(_progressResult);

            // The cast truncates, so 0.999 shows 99%.
            Percent.text = ((int)(_progressResult * 100)) + "%";
            PercentShadow.text = Percent.text;
        }

        private string GetRandomText()
        {
            // Without a StateManager (before Init) the advice comes from three fixed keys; after
            // Init it comes from the key list of advice view "0".
            if (_stateManager == null)
            {
                string[] texts =
                {
                    "advice_0",
                    "advice_1",
                    "advice_2"
                };

                return Localization.Get(texts[UnityEngine.Random.Range(0, texts.Length)], string.Empty);
            }
            
            List<string> advices = _stateManager.Views.AdvicesView["0"].Advices;
            return Localization.Get(advices[UnityEngine.Random.Range(0, advices.Count)], string.Empty);
        }

        public void HideLoader()
        {
            _isShowLoader = false;
            // With bundles still loading, hiding is left to RemoveBundle when the last one is
            // removed.
            if (_loadingBundles.Count == 0)
            {
                Hide();
            }
        }

        public void ShowLoader()
        {
            _isShowLoader = true;
            Show();
        }

        private void ShowAnimation()
        {
            StopAllCoroutines();
        }

        private void AdviceUpdate()
        {
            if (_timer != null)
            {
                // Dispose the old timer before creating a new one, so two timers never update the
                // label.
                _timer.Dispose();
            }
            AdviceLabel.text = GetRandomText();
            // Shows one advice now and passes Timer.Create a callback that picks another random
            // advice, with 5 as its first argument.
            _timer = Timer.Create(5, () =>
            {
                AdviceLabel.text = GetRandomText();
            }, false);
        }

        private void Show()
        {
            // Coroutines are stopped even when already shown; the early return only skips the
            // setup below.
            StopAllCoroutines();

            if (IsShow)
            {
                return;
            }

            // Resets the smoothed value so the bar animates up from 0 on each new show.
            _progressResult = 0;
            AdviceObject.SetActive(true);

            if (IsCustomShow)
            {
                Panel.SetActive(false);
                IsShow = true;
                return;
            }

            // Hide sets _timer to null, so a show after a hide restarts the advice rotation.
            if (_timer == null)
            {
                AdviceUpdate();
            }

            Panel.SetActive(true);

            if (_startLoadAnimation)
            {
                ShowAnimation();
            }

            // Layout is recomputed because orientation may have changed while the panel was
            // inactive.
            OnResolutionChange();

            IsShow = true;
        }

        public void OnFinishedAnimationOut()
        {
            Panel.SetActive(false);
            IsShow = false;
            // Clearing IsCustomShow means the next Show uses the panel unless SetCustomShow(true)
            // is called again.
            IsCustomShow = false;

            if (OnFinishedAnimationOutAction != null)
            {
                OnFinishedAnimationOutAction();
            }
        }

        private void Hide()
        {
            // The timer is disposed even when the loader is not shown, before the IsShow check.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (!IsShow)
            {
                return;
            }
            OnFinishedAnimationOut();
        }

        public void AddBundle(string bundle)
        {
            int count = _loadingBundles.Count;
            if (!_loadingBundles.Contains(bundle))
            {
                _loadingBundles.Add(bundle);
            }
            // Show runs only when the list goes from empty to non-empty, not on each added bundle.
            if (count == 0 && _loadingBundles.Count != 0)
            {
                Show();
            }

            AssetSource source = AssetManager.GetSource(bundle);
            _sourcesProgress.Add(source);
        }

        public void RemoveBundle(string bundle)
        {
            if (_loadingBundles.Contains(bundle))
            {
                _loadingBundles.Remove(bundle);
            }
            else
            {
                // Names that are not in the list are ignored and leave the sources untouched.
                return;
            }

            if (_loadingBundles.Count == 0)
            {
                // Dropping all sources makes Update treat the bundle phase as complete.
                _sourcesProgress.Clear();
                if (!_isShowLoader)
                {
                    Hide();
                }
            }
        }
    }
}
