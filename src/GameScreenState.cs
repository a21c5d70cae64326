using System;

public abstract partial class GameScreen
{
    public FeatureFlags GetScreenManager()
    {
        return mFeatureFlags;
    }

    public void SetScreenManager(FeatureFlags screenManager)
    {
        mFeatureFlags = screenManager;
    }

    public ScreenState GetScreenState()
    {
        return mScreenState;
    }

    /// <summary>
    /// A popup leaves the screens beneath it uncovered.
    /// </summary>
    public bool IsPopup()
    {
        return mIsPopup;
    }

    public void SetIsPopup(bool isPopup)
    {
        mIsPopup = isPopup;
    }

    public void SetTransitionOnTime(TimeSpan time)
    {
        mTransitionOnTime = time;
    }

    public void SetTransitionOffTime(TimeSpan time)
    {
        mTransitionOffTime = time;
    }

    public TimeSpan GetExitTransitionTime()
    {
        return mTransitionOffTime;
    }

    /// <summary>
    /// 0 when fully on, 1 when fully off.
    /// </summary>
    public float GetTransitionPosition()
    {
        return mTransitionPosition;
    }

    /// <summary>
    /// 1 when fully on, 0 when fully off.
    /// </summary>
    public float GetTransitionAlpha()
    {
        return 1.0f - mTransitionPosition;
    }

    public bool IsExiting()
    {
        return mIsExiting;
    }

    /// <summary>
    /// Update is told whether another screen already holds focus, so the screen is active when none
    /// does and it is on or coming on.
    /// </summary>
    public bool IsActive()
    {
        return !mOtherScreenHasFocus && (mScreenState == ScreenState.TransitionOn || mScreenState == ScreenState.Active);
    }

    /// <summary>
    /// True while the screen is going off or hidden, under a screen that covers it or leaving.
    /// </summary>
    public bool IsCovered()
    {
        return mScreenState == ScreenState.TransitionOff || mScreenState == ScreenState.Hidden;
    }

    /// <summary>
    /// Drawn instead of Draw while content is still loading.
    /// </summary>
    public virtual void DrawLoading(float elapsedTime)
    {
    }
}
