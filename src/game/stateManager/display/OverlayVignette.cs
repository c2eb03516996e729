/*
 * Drives full-screen fades by animating shader floats and text alpha in coroutines, each started
 * by a public method that takes an optional callback to run when the animation ends. The main
 * vignette ramps _VignettePower between 0 and 300, and the movie vignette between 0 and 5. The
 * custom vignette closes a circular hole around a target point. Text fades through the alpha of
 * its renderer's material color, stepping by Time.deltaTime once per frame. None of these methods
 * stops a running coroutine, so overlapping calls animate the same materials at once.
 */
using System.Collections;
using UnityEngine;
using System;

namespace Assets.game.stateManager.display
{
	public class OverlayVignette : MonoBehaviour
	{
        public GameObject VignetteGo;
        public GameObject TextGo;
        public MeshRenderer Vignette;
        public TextMesh Text;
        public TextMesh MovieText;
        public TextMesh MovieTextShadow;

		public GameObject VignetteCustomGo;
		public MeshRenderer VignetteCustomMeshRenderer;

		public MeshRenderer VignetteMovieMeshRenderer;

		/// <summary>
		/// Set true by ShowText while it holds text for an unlimited time; HideText clears it to
		/// end that hold.
		/// </summary>
		private System.Boolean _showText = false;

	    /// <summary>
	    /// Fades the screen to the full vignette over fadeTime, then optionally shows text for
	    /// about textShowTime seconds, then calls onHide.
	    /// </summary>
	    public void HideWithFadeVignette(Action onHide, float fadeTime = 1f, float textShowTime = 3.0f, string text = "")
	    {
			StartCoroutine(Hide(onHide, fadeTime,textShowTime, text));
	    }

		/// <summary>
		/// fadeTime1 closes onto the target, fadeTimePause holds, and fadeTime2 closes fully; the
		/// custom vignette stays active until HideTargetVignette is called.
		/// </summary>
		public void HideWithFocusOnTargetVignette(Action onHide, float fadeTime1, float fadeTimePause, float fadeTime2, Vector2 targetPos, float targetRadius )
	    {
			StartCoroutine(HideAndFocusOnTarget(onHide, fadeTime1, fadeTimePause, fadeTime2, targetPos, targetRadius));
	    }

		public void HideTargetVignette()
		{
			VignetteCustomGo.SetActive(false);
		}

		/// <summary>
		/// The reverse of HideWithFadeVignette: the vignette opens from full to none and is
		/// deactivated before onShow runs.
		/// </summary>
		public void ShowWithFadeVignette(Action onShow = null, float fadeTime = 1f)
		{
			StartCoroutine(Show(onShow, fadeTime));
		}

		/// <summary>
		/// A negative textShowTime keeps the text on screen until HideText is called.
		/// </summary>
		public void ShowTextOnly(Action onShow, float textShowTime, string text)
		{
			StartCoroutine(ShowText(onShow, textShowTime, text));
		}

		/// <summary>
		/// Jumps straight to the closed main vignette, the power value that Hide ramps toward.
		/// </summary>
		public void ShowVignetteInstant()
		{
            Vignette.gameObject.SetActive(true);
            Renderer vigneteRenderer = Vignette;
			vigneteRenderer.material.SetFloat("_VignettePower", 300f);
		}

		public void ShowMovieText(Action onShow, float delayBegin, float fadeInTime, string text)
		{
			StartCoroutine(ShowMovieTextCoroutine(onShow, text, delayBegin, fadeInTime));
		}

		/// <summary>
		/// Does nothing when text is empty, and then never calls onShow. Text and shadow share one
		/// alpha, so they fade together.
		/// </summary>
		private IEnumerator ShowMovieTextCoroutine (Action onShow, string text, float delayBegin = 0.0f, float fadeInTime = 0.0f)
		{
			if (text != string.Empty)
			{		
				yield return new WaitForSeconds(delayBegin);

			    Renderer textRenderer = MovieText.GetComponent<Renderer>();
			    Renderer shadowRenderer = MovieTextShadow.GetComponent<Renderer>();
			    Color primColor = textRenderer.material.color;
			    // Both start fully transparent before being activated, so neither flashes at the
			    // alpha its material already had.
			    primColor.a = 0.0f;

			    Color primShadowColor = shadowRenderer.material.color;
			    primShadowColor.a = 0.0f;
				
			    textRenderer.material.color = primColor;    
			    MovieText.text = text;
			    MovieText.gameObject.SetActive(true);

			    shadowRenderer.material.color = primShadowColor;   
			    MovieTextShadow.text = text;
			    MovieTextShadow.gameObject.SetActive(true);

				float currentTime = 0;
				// Example: a fadeInTime of 0.5 at 60 fps takes about 30 frames, with alpha rising
				// by about 0.033 on each.
				while (currentTime <= fadeInTime)
				{
					primColor.a = currentTime/fadeInTime;	
					primShadowColor.a = primColor.a;

					textRenderer.material.color = primColor;		
					shadowRenderer.material.color = primShadowColor;			

					currentTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}

				// The loop can stop short of full alpha, so both alphas are forced to 1 here.
				primColor.a = 1f;
				primShadowColor.a = 1f;
				textRenderer.material.color = primColor;
				shadowRenderer.material.color = primShadowColor;

				if (onShow != null)
					onShow();
			}
		}

		/// <summary>
		/// Fades text in over a fixed 0.5 seconds. For a non-negative textShowTime it also fades
		/// out over about 0.5 seconds, so textShowTime covers the whole sequence: a value of 3
		/// gives 0.5 in, 2 held and 0.5 out. Empty text calls onShow at once.
		/// </summary>
		private IEnumerator ShowText(Action onShow, float textShowTime, string text)
		{
			if (text != string.Empty)
			{		
				Color primColor = Text.GetComponent<Renderer>().material.color;
				primColor.a = 0f;
				Text.GetComponent<Renderer>().material.color = primColor;

				Text.text = text;
				Text.fontSize = 80;
				Text.gameObject.SetActive(true);

				var currentTime = 0f;
				while (currentTime <= 0.5f)
				{
					primColor.a = currentTime/ 0.5f;	
					Text.GetComponent<Renderer>().material.color = primColor;				
					currentTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}

                // Negative duration: waits until HideText clears _showText, then returns without
                // calling onShow or hiding the text, which HideTextCoroutine does.
                if (textShowTime < 0f)
                {
                    _showText = true;

                    while (_showText)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    yield break;
                }
                else
                {
                    // Subtracts the two half-second fades; a textShowTime under 1 skips the hold.
                    float showTime = textShowTime - 1f;
                    yield return new WaitForSeconds(showTime > 0f ? showTime : 0f);

                    // currentTime carries over from the fade-in, so the fade-out starts near alpha
                    // 1 and runs down to 0.
                    while (currentTime >= 0f)
                    {
                        primColor.a = currentTime/ 0.5f;	
                        Text.GetComponent<Renderer>().material.color = primColor;				
                        currentTime -= Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
				    Text.gameObject.SetActive(false);
                }
			}
			if (onShow != null)
				onShow();
		}

        /// <summary>
        /// Clearing _showText first releases any ShowText coroutine waiting in its unlimited hold.
        /// </summary>
        public void HideText(float textHideTime = 0f)
        {
            _showText = false;

            StartCoroutine(HideTextCoroutine(textHideTime));
        }

        private IEnumerator HideTextCoroutine(float hideTime = 0f)
        {
			Color primColor = Text.GetComponent<Renderer>().material.color;
			primColor.a = 0f;
			Text.GetComponent<Renderer>().material.color = primColor;

            // Counts down from hideTime, so alpha goes from 1 to 0; for example, a hideTime of 0.5
            // fades out over about 30 frames at 60 fps.
            float currentTime = hideTime;
            while (currentTime >= 0f)
            {
                primColor.a = currentTime/hideTime;	
                Text.GetComponent<Renderer>().material.color = primColor;				
                currentTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
			Text.gameObject.SetActive(false);
        }

		/// <summary>
		/// Sets the movie vignette to its full power of 5, the end value of
		/// ShowMovieVignetteCoroutine.
		/// </summary>
		public void ShowMovieVignetteInstant()
		{
			VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", 5f);
			VignetteMovieMeshRenderer.gameObject.SetActive (true);
		}

		public void HideMovieVignetteInstant()
		{
			VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", 0);
			VignetteMovieMeshRenderer.gameObject.SetActive (false);
		}

		public void ShowMovieVignette(Action onShow, float fadeTime)
		{
			StartCoroutine(ShowMovieVignetteCoroutine(onShow, fadeTime));
		}

		/// <summary>
		/// Ramps the movie vignette power from 0 to 5 over fadeTime, with the fraction clamped to
		/// at most 1. The object stays active afterwards.
		/// </summary>
		private IEnumerator ShowMovieVignetteCoroutine (Action onShow, float fadeTime)
		{
			VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", 0);
			VignetteMovieMeshRenderer.gameObject.SetActive (true);

			float fadeAmount = 0;
			while (fadeAmount <= fadeTime)
			{
				float currentFade = fadeAmount/fadeTime;
				if (currentFade > 1f)
				{
					currentFade = 1f;
				}
				VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", currentFade*5f);
				fadeAmount += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			if (onShow != null)
				onShow();
		}

		public void HideMovieVignette(Action onHide, float fadeTime)
		{
			StartCoroutine(HideMovieVignetteCoroutine(onHide, fadeTime));
		}

		/// <summary>
		/// Ramps the power from 5 down to 0 over fadeTime, then deactivates the object before
		/// onHide runs.
		/// </summary>
		private IEnumerator HideMovieVignetteCoroutine (Action onHide, float fadeTime)
		{
			VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", 5f);
			VignetteMovieMeshRenderer.gameObject.SetActive (true);

			float fadeAmount = fadeTime;
			while (fadeAmount > 0)
			{
				float currentFade = fadeAmount/fadeTime;
				if (currentFade < 0f)
				{
					currentFade = 0f;
				}
				VignetteMovieMeshRenderer.material.SetFloat("_VignettePower", currentFade*5f);
				fadeAmount -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			VignetteMovieMeshRenderer.gameObject.SetActive (false);

			if (onHide != null)
				onHide();
		}		

        /// <summary>
        /// Opens the main vignette: the power starts at 300 and falls with the time left, so a
        /// fadeTime of 1 gives 150 after half a second. The object is then deactivated.
        /// </summary>
        private IEnumerator Show(Action onShow, float fadeTime)
        {
            Vignette.gameObject.SetActive(true);
            Renderer vigneteRenderer = Vignette;
            var fadeAmount = fadeTime;
            while (fadeAmount > 0.0f)
            {
                vigneteRenderer.material.SetFloat("_VignettePower", fadeAmount / fadeTime * 300f);
                fadeAmount -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            Vignette.gameObject.SetActive(false);
            if (onShow != null)
                onShow();
        }

	    /// <summary>
	    /// Closes the main vignette from power 0 toward 300 over fadeTime. Then it runs a text
	    /// sequence much like the timed branch of ShowText and waits one more frame before onHide.
	    /// </summary>
	    private IEnumerator Hide(Action onHide, float fadeTime, float textShowTime = 3.0f, string text = "")
	    {
            Vignette.gameObject.SetActive (true);
            Renderer vigneteRenderer = Vignette;
	        var fadeAmount = 0f;
	        while (fadeAmount < fadeTime)
	        {
                vigneteRenderer.material.SetFloat("_VignettePower", fadeAmount / fadeTime * 300f);
	            fadeAmount += Time.deltaTime;
	            yield return new WaitForEndOfFrame();
	        }
	        if (text != string.Empty)
	        {

	            Color primColor = Text.GetComponent<Renderer>().material.color;
                primColor.a = 0f;
                Text.GetComponent<Renderer>().material.color = primColor;

                Text.text = text;
                Text.fontSize = 80;
                Text.gameObject.SetActive(true);

	            var currentTime = 0f;
	            while (currentTime <= 0.5f)
	            {
                    primColor.a = currentTime/ 0.5f;	
				    Text.GetComponent<Renderer>().material.color = primColor;				
				    currentTime += Time.deltaTime;
	                yield return new WaitForEndOfFrame();
	            }

				yield return new WaitForSeconds(textShowTime - 1f);

	            while (currentTime >= 0f)
	            {
                    primColor.a = currentTime/ 0.5f;	
				    Text.GetComponent<Renderer>().material.color = primColor;				
				    currentTime -= Time.deltaTime;
	                yield return new WaitForEndOfFrame();
	            }
			    Text.gameObject.SetActive(false);
	        }

	        // One extra frame passes after the last vignette or text update before onHide runs.
	        yield return new WaitForEndOfFrame();

	        if (onHide != null)
	            onHide();
	    }

		/// <summary>
		/// Phase one centres on target with a 100-pixel fade width and lerps the inner radius from
		/// 1 to targetRadius.
		/// </summary>
		private IEnumerator HideAndFocusOnTarget (Action onHide, float fadeTimePt1, float fadeTimePt2, float fadeTimePt3, Vector2 target, float targetRadius)
		{
			VignetteCustomGo.gameObject.SetActive (true);
			Renderer vigneteRenderer = VignetteCustomMeshRenderer;

			// fade in from normal to target pos
			float fadeInPixels = 100f;
			vigneteRenderer.material.SetFloat ("_VignetteFadeWidth", fadeInPixels);
			vigneteRenderer.material.SetFloat ("_VignetteTargetObjectPosX", target.x);
			vigneteRenderer.material.SetFloat ("_VignetteTargetObjectPosY", target.y);

			var fadeAmount = 0f;
			while (fadeAmount < fadeTimePt1)
			{
				float currentRadius = Mathf.Lerp(1f, targetRadius, fadeAmount / fadeTimePt1);
				vigneteRenderer.material.SetFloat ("_VignetteInnerRadius", currentRadius);
				fadeAmount += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
					
			yield return new WaitForSeconds(fadeTimePt2);

			// fade out from target pos to full vignette
			fadeAmount = 0f;
			while (fadeAmount < fadeTimePt3)
			{
				float currentRadius = Mathf.Lerp(targetRadius, 0f, fadeAmount / fadeTimePt3);
				vigneteRenderer.material.SetFloat ("_VignetteInnerRadius", currentRadius);
				// The fade width shrinks linearly with time; halfway through fadeTimePt3 it is 50.
				vigneteRenderer.material.SetFloat ("_VignetteFadeWidth", fadeInPixels * (fadeTimePt3 - fadeAmount ) / fadeTimePt3);
				fadeAmount += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			// Both loops stop short of their end values, so the closed state is set here;
			// VignetteCustomGo stays active.
			vigneteRenderer.material.SetFloat ("_VignetteInnerRadius", 0f);
			vigneteRenderer.material.SetFloat ("_VignetteFadeWidth", 0f);							

			if (onHide != null)
				onHide();
		}
    }
}
