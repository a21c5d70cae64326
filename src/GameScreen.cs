/*
 * Base screen that tracks whether content is loaded and runs an on/off transition.
 * mTransitionPosition goes from 1 (fully off) to 0 (fully on). Update moves it toward 0 while the
 * screen is shown, and toward 1 while it is covered or exiting. It then sets mScreenState by
 * whether the transition is still running. An exit with a nonzero exit time waits for the off
 * transition to finish before the screen manager removes and unloads the screen.
 */
using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Avoider;

public abstract partial class GameScreen
{
    public bool IsContentLoaded;
    private bool mIsPopup;
    private ScreenState mScreenState;
    private bool mIsFirstUpdate;
    private bool mIsExiting;
    private bool mOtherScreenHasFocus;
    private FeatureFlags mFeatureFlags;
    private float mPauseAlpha;
    private TimeSpan mTransitionOnTime = TimeSpan.Zero;
    private TimeSpan mTransitionOffTime = TimeSpan.Zero;
    /// <summary>
    /// Starts at 1, so a new screen transitions on from fully off.
    /// </summary>
    private float mTransitionPosition = 1.0f;

    protected GameScreen()
    {
    }

    public virtual void LoadContent()
    {
        IsContentLoaded = true;
        // mIsFirstUpdate stays true until the screen first reaches Active.
        mIsFirstUpdate = true;
    }

    public virtual void UnloadContent()
    {
        IsContentLoaded = false;
    }

    public virtual void Update(float elapsedTime, bool otherScreenHasFocus, bool isScreenCovered)
    {
        // Stored before the content check, so it stays current while content is not loaded.
        mOtherScreenHasFocus = otherScreenHasFocus;

        if (!IsContentLoaded)
        {
            return;
        }

        if (mIsExiting)
        {
            mScreenState = ScreenState.TransitionOff;

            // UpdateTransition returns false once the position reaches 1. Only then is the screen
            // removed and the exiting flag cleared.
            if (!UpdateTransition(elapsedTime, mTransitionOffTime, 1))
            {
                GetScreenManager().RemoveScreenAndUnload(this);
                mIsExiting = false;
            }
        }
        else if (isScreenCovered)
        {
            // A covered screen transitions off and ends Hidden; it stays in the manager.
            if (UpdateTransition(elapsedTime, mTransitionOffTime, 1))
            {
                mScreenState = ScreenState.TransitionOff;
            }
            else
            {
                mScreenState = ScreenState.Hidden;
            }
        }
        else
        {
            if (UpdateTransition(elapsedTime, mTransitionOnTime, -1))
            {
                mScreenState = ScreenState.TransitionOn;
            }
            else
            {
                mScreenState = ScreenState.Active;
                mIsFirstUpdate = false;
            }
        }
    }

    public virtual bool UpdateTransition(float elapsedTime, TimeSpan time, int direction)
    {
        float transitionDelta;

        if (time == TimeSpan.Zero)
        {
            // A zero time gives a step of 1, so the transition finishes in a single call.
            transitionDelta = 1.0f;
        }
        else
        {
            // The step is the fraction of the transition time that elapsed. For example, 0.1 s
            // with a 500 ms time gives 0.1 * 1000 / 500 = 0.2, so five updates cross the range.
            transitionDelta = (float)(elapsedTime * 1000.0f / time.TotalMilliseconds);
        }

        mTransitionPosition += transitionDelta * direction;

        // At either end the position is clamped to 0..1 and the call returns false; true means the
        // transition is still under way.
        if (mTransitionPosition <= 0.0f || mTransitionPosition >= 1.0f)
        {
            mTransitionPosition = MathHelper.Clamp(mTransitionPosition, 0.0f, 1.0f);
            return false;
        }

        return true;
    }

    public virtual void HandleInput(InputState input)
    {
    }

    public virtual void Draw(float elapsedTime)
    {
    }

    public virtual void PreRender(float elapsedTime)
    {
    }

    public virtual void ExitScreen()
    {
        // With no exit transition time the screen is removed at once; otherwise Update runs the
        // off transition first and removes it then.
        if (GetExitTransitionTime() == TimeSpan.Zero)
        {
            GetScreenManager().RemoveScreenAndUnload(this);
            return;
        }

        mIsExiting = true;
    }
}
