#region File Description
//-----------------------------------------------------------------------------
// AudioManager.cs
//
//-----------------------------------------------------------------------------
#endregion

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

/// <summary>
/// AudioManager is a game component responsible for managing sound banks and positional audio.
/// </summary>
public sealed class AudioManager : GameComponent
{
    /// <summary>
    /// A container class for an audio instance with 3D and 2D data.
    /// </summary>
    private sealed class TrackedCue
    {
        public Cue Cue;
        public Vector3 Position;
        public Vector3 Velocity;

        public TrackedCue()
        {
        }
    }

    private AudioEngine mEngine = null;
    private Dictionary<int, SoundBank> mSoundBanks = new Dictionary<int, SoundBank>();
    private Dictionary<int, WaveBank> mWaveBanks = new Dictionary<int, WaveBank>();

    /// <summary>
    /// Private constructor to enforce as singleton.
    /// </summary>
    /// <param name="game"></param>
    /// <param name="engineName"></param>
    private AudioManager(Game game, string engineName)
        : base(game)
    {
        // Without audio hardware the engine stays null; callers such as GetCue and PlayCue check
        // for that.
        try
        {
            mEngine = new AudioEngine(engineName);
        }
        catch (NoAudioHardwareException)
        {
            mEngine = null;
            foreach (SoundBank bank in mSoundBanks.Values)
            {
                bank.Dispose();
            }

            foreach (WaveBank bank in mWaveBanks.Values)
            {
                bank.Dispose();
            }
        }
    }

    private static AudioManager s_Instance = null;

    private static AudioListener mAudioListener = new AudioListener();
    private static AudioEmitter mAudioEmitter = new AudioEmitter();
    private static List<TrackedCue> mPlaying3DCues = new List<TrackedCue>();
    private static Stack<TrackedCue> mFreeList = new Stack<TrackedCue>();

    public static AudioListener GetListener()
    {
        return mAudioListener;
    }

    public static void SetListener( AudioListener listener )
    {
        mAudioListener = listener;
    }

    /// <summary>
    /// Create the AudioManager object
    /// </summary>
    /// <param name="game">the Xna game to attach the component to</param>
    /// <param name="engineName">the path to the engine file</param>
    public static void Initialize(Game game, string engineName)
    {
        s_Instance = new AudioManager(game, engineName);
        if (game != null)
        {
            game.Components.Add(s_Instance);
        }
    }

    public static void ApplyGlobalVariables()
    {
        if (s_Instance.mEngine == null)
        {
            return;
        }

        // The music and effects volumes are written to the engine's global variables of the same
        // names.
        s_Instance.mEngine.SetGlobalVariable("MusicVolume", NetworkScoreComponent.MusicVolume);
        s_Instance.mEngine.SetGlobalVariable("EffectsVolume", NetworkScoreComponent.EffectsVolume);
    }
    

    /// <summary>
    /// Disposes the category's banks and removes them from the tables.
    /// </summary>
    public static void UnloadBank(SoundCategory sound)
    {
        if (s_Instance.mSoundBanks.ContainsKey( (int)sound))
        {
            s_Instance.mSoundBanks[(int)sound].Dispose();
            s_Instance.mSoundBanks.Remove( (int)sound);
        }

        if (s_Instance.mWaveBanks.ContainsKey( (int)sound))
        {
            s_Instance.mWaveBanks[(int)sound].Dispose();
            s_Instance.mWaveBanks.Remove( (int)sound);
        }
    }

    /// <summary>
    /// Loading is idempotent per category; bank files follow the category name, as in
    /// Sounds_&lt;category&gt;.xsb and .xwb.
    /// </summary>
    public static void LoadBank(SoundCategory sound)
    {
        if (!s_Instance.mSoundBanks.ContainsKey((int)sound))
        {
            s_Instance.mSoundBanks.Add((int)sound, new SoundBank(s_Instance.mEngine, "Content/Sounds/Sounds_" + sound.ToString() + ".xsb"));
        }

        if (!s_Instance.mWaveBanks.ContainsKey((int)sound))
        {
            s_Instance.mWaveBanks.Add((int)sound, new WaveBank(s_Instance.mEngine, "Content/Sounds/Sounds_" + sound.ToString() + ".xwb"));
        }
    }

    public static Cue GetCue(SoundCategory bank, string name)
    {
        // The dictionary indexer throws for a category not yet loaded, so LoadBank must come
        // first.
        if (s_Instance == null || s_Instance.mEngine == null ||
            s_Instance.mSoundBanks[(int)bank] == null || s_Instance.mWaveBanks[(int)bank] == null)
        {
           return null;
        }
        return s_Instance.mSoundBanks[(int)bank].GetCue(name);
    }
    
    /// <summary>
    /// Play a sound
    /// </summary>
    /// <param name="bank">the bank the sound is in</param>
    /// <param name="name">the name of the sound</param>
    public static void PlayCue(SoundCategory bank, string name)
    {
        if (s_Instance != null && s_Instance.mEngine != null &&
            s_Instance.mSoundBanks[(int)bank] != null && s_Instance.mWaveBanks[(int)bank] != null)
        {
            s_Instance.mSoundBanks[(int)bank].PlayCue(name);
        }
    }

    /// <summary>
    /// Fire and forget: the shared emitter is reused, so its values count only at the time of the
    /// call.
    /// </summary>
    public static void PlayPositionalCue(SoundCategory bank, string name, Vector2 position, Vector2 velocity)
    {
        // Sounds more than 1000 units from the listener in the XY plane are skipped.
        if (Vector2.Distance(new Vector2( mAudioListener.Position.X, mAudioListener.Position.Y), position) > 1000 )
        {
            return;
        }

        // Create the audio emitter
        mAudioEmitter.Position = new Vector3(position, 0.0f);
        mAudioEmitter.Forward = Vector3.Zero;
        mAudioEmitter.Up = Vector3.Zero;
        mAudioEmitter.Velocity = new Vector3(velocity, 0.0f);

        // Play the sound
        s_Instance.mSoundBanks[(int)bank].PlayCue(name, mAudioListener, mAudioEmitter);
    }

    /// <summary>
    /// Play a sound with 3D position and velocity data
    /// </summary>
    /// <param name="bank">The bank the sound is in</param>
    /// <param name="name">The name of the sound</param>
    /// <param name="position">The position of the sound in 3D space</param>
    /// <param name="velocity">The velocity of the sound</param>
    /// <returns>The Cue corresponding to the sound being played</returns>
    public static Cue PlayTrackedCue(SoundCategory bank, string name, Vector2 position, Vector2 velocity)
    {
        if (Vector2.Distance(new Vector2(mAudioListener.Position.X, mAudioListener.Position.Y), position) > 1000)
        {
            return null;
        }

        // Get a free instance from the stack
        TrackedCue instance;
        // Finished wrappers are recycled from the free list to avoid new allocations.
        if (mFreeList.Count > 0)
        {
            instance = mFreeList.Pop();
        }
        else
        {
            instance = new TrackedCue();
        }

        // Create the instance
        instance.Cue = s_Instance.mSoundBanks[(int)bank].GetCue(name);
        instance.Position = new Vector3(position, 0.0f);
        instance.Velocity = new Vector3(velocity, 0.0f);
        Set3DData(instance);
        instance.Cue.Play();

        // Add to the audio list
        mPlaying3DCues.Add(instance);

        // return instance
        return instance.Cue;
    }

    /// <summary>
    /// Allows the game component to update itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    public override void Update(GameTime gameTime)
    {
        // Update our 3D positions
        int i = 0;
        // Walks by index so the current item can be removed without skipping the next one; the
        // index advances only for kept items.
        while (i < mPlaying3DCues.Count)
        {
            TrackedCue instance = mPlaying3DCues[i];

            // if the cue is stopped, remove it and just continue on
            if (instance.Cue.IsStopped)
            {
                instance.Cue.Dispose();
                mFreeList.Push(instance);
                mPlaying3DCues.RemoveAt(i);
                continue;
            }

            // Update the 3D position of the cue, and increment
            Set3DData(instance);
            i++;
        }
        // The engine update must run each frame for 3D settings and cue states to take effect.
        if (mEngine != null)
        {
            mEngine.Update();
        }
        base.Update(gameTime);
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
                foreach (SoundBank bank in mSoundBanks.Values)
                {
                    bank.Dispose();
                }

                foreach (WaveBank bank in mWaveBanks.Values)
                {
                    bank.Dispose();
                }
                mWaveBanks.Clear();
                mSoundBanks.Clear();
                if (mEngine != null)
                {
                    mEngine.Dispose();
                    mEngine = null;
                }
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }


    /// <summary>
    /// Helper function to set 3D audio data on a cue
    /// </summary>
    /// <param name="cue3D">the audio cue data</param>
    private static void Set3DData(TrackedCue cue3D)
    {
        mAudioEmitter.Position = cue3D.Position;
        mAudioEmitter.Forward = Vector3.Zero;
        mAudioEmitter.Up = Vector3.Zero;
        mAudioEmitter.Velocity = cue3D.Velocity;
        cue3D.Cue.Apply3D(mAudioListener, mAudioEmitter);
    }
}
