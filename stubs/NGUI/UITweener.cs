// Stand-in for NGUI's UITweener: the base of the tweens. An enabled tween moves its factor from 0
// to 1 (or back) over duration seconds, after delay, on the engine's frame loop, shapes it by
// method and animationCurve, applies it through OnUpdate, and runs onFinished when a one-way play
// ends.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseInOut,
    }

    public enum Style
    {
        Once,
        Loop,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    int mDirection = 1;
    bool mStarted;
    float mDelayLeft;

    /// <summary>
    /// How far the tween has got, from 0 (from) to 1 (to).
    /// </summary>
    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void AddOnFinished(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Add(onFinished, del, oneShot);
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        EventDelegate.Add(onFinished, del);
    }

    public void PlayForward()
    {
        Play(1);
    }

    public void PlayReverse()
    {
        Play(-1);
    }

    void Play(int direction)
    {
        mDirection = direction;
        enabled = true;
    }

    /// <summary>
    /// Puts the tween back at the start of its current direction; the delay counts again.
    /// </summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection > 0 ? 0f : 1f;
        Sample(mFactor, false);
    }

    /// <summary>
    /// Applies the value at factor, shaped by method and animationCurve.
    /// </summary>
    public void Sample(float factor, bool isFinished)
    {
        float value = Mathf.Clamp01(factor);
        if (method == Method.EaseInOut) value = 0.5f - 0.5f * Mathf.Cos(value * Mathf.PI);
        if (animationCurve != null) value = animationCurve.Evaluate(value);
        OnUpdate(value, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    protected virtual void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f) return;
            delta = -mDelayLeft;
        }

        float step = duration > 0f ? delta / duration : 1f;
        mFactor += mDirection * step;

        if (style == Style.Loop)
        {
            mFactor -= Mathf.Floor(mFactor);
            Sample(mFactor, false);
            return;
        }

        if (mFactor > 0f && mFactor < 1f)
        {
            Sample(mFactor, false);
            return;
        }

        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, true);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    /// <summary>
    /// The tween of type T on go (added if missing), set to play forward from its start over
    /// duration seconds.
    /// </summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mDirection = 1;
        comp.mFactor = 0f;
        comp.duration = duration;
        comp.enabled = true;
        return comp;
    }

    /// <summary>
    /// Finishes a tween begun with no duration at once.
    /// </summary>
    protected void EndIfInstant()
    {
        if (duration > 0f) return;
        Sample(1f, true);
        enabled = false;
    }
}
