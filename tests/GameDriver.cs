using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as Program does and runs it a frame at a time the way its loop does (SDL's
/// events, Update, Draw), with a chosen frame time so seconds of game time pass quickly. Each
/// driver gets a storage folder of its own.
/// </summary>
internal sealed class GameDriver : IDisposable
{
    static readonly MethodInfo DoUpdate = typeof(Game).GetMethod("DoUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly MethodInfo DoDraw = typeof(Game).GetMethod("DoDraw", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly FieldInfo Platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly Type Threading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
    static readonly MethodInfo RunQueued = Threading.GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

    public readonly Physics Game;
    public readonly string StorageFolder;
    private readonly MethodInfo mPumpEvents;
    private TimeSpan mTotal;

    public GameDriver(string storageFolder = null)
    {
        StorageFolder = storageFolder ?? Path.Combine(Path.GetTempPath(), "avoider-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("AVOIDER_STORAGE", StorageFolder);

        // A fresh game in this process starts from the statics a first start finds.
        FeatureFlags.ContentLoaded = false;
        NetworkScoreComponent.DefaultMaterial = null;
        FloodedRenderEngine.SceneManager.ParticleEffectManager = null;
        typeof(SignedInGamer).GetField("SignedOut", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Guide.ShowSignIn(1, false);
        Guide.IsTrialMode = true;

        // Loading threads hand their graphics work to the thread that drives the game.
        Threading.GetField("_mainThreadId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Environment.CurrentManagedThreadId);
        Game = new Physics();
        Game.RunOneFrame();
        object platform = Platform.GetValue(Game);
        mPumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    public FeatureFlags Screens
    {
        get { return (FeatureFlags)Game.Components[Game.Components.Count - 1]; }
    }

    public void Frame(float seconds)
    {
        mPumpEvents.Invoke(Platform.GetValue(Game), null);
        RunQueued.Invoke(null, null);
        mTotal += TimeSpan.FromSeconds(seconds);
        GameTime time = new GameTime(mTotal, TimeSpan.FromSeconds(seconds));
        DoUpdate.Invoke(Game, new object[] { time });
        DoDraw.Invoke(Game, new object[] { time });
    }

    public void Run(float seconds, float frame = 1f / 30f)
    {
        for (float passed = 0f; passed < seconds; passed += frame)
        {
            Frame(frame);
        }
    }

    /// <summary>
    /// Runs frames until the condition holds, giving loading threads real time too.
    /// </summary>
    public void RunUntil(Func<bool> condition, float seconds = 30f, float frame = 1f / 30f)
    {
        for (float passed = 0f; !condition(); passed += frame)
        {
            Assert.True(passed < seconds, "condition not reached in " + seconds + " s of game time");
            Frame(frame);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// Sends a key press through SDL's event queue, as a keyboard does, for one frame.
    /// </summary>
    public void Press(Keys key)
    {
        Send(0x300, key);
        Frame(1f / 30f);
        Send(0x301, key);
        Frame(1f / 30f);
    }

    public void Hold(Keys key, bool down)
    {
        Send(down ? 0x300u : 0x301u, key);
    }

    static void Send(uint type, Keys key)
    {
        byte[] ev = new byte[56];
        BitConverter.GetBytes(type).CopyTo(ev, 0);
        ev[12] = (byte)(type == 0x300 ? 1 : 0);
        BitConverter.GetBytes(SdlKey(key)).CopyTo(ev, 20);
        Assert.Equal(1, SDL_PushEvent(ev));
    }

    static int SdlKey(Keys key)
    {
        switch (key)
        {
            case Keys.Enter: return 13;
            case Keys.Escape: return 27;
            case Keys.Space: return 32;
            case Keys.Right: return 0x4000004F;
            case Keys.Left: return 0x40000050;
            case Keys.Down: return 0x40000051;
            case Keys.Up: return 0x40000052;
            default: return char.ToLowerInvariant((char)key);
        }
    }

    [DllImport("libSDL2-2.0.so.0")]
    static extern int SDL_PushEvent(byte[] ev);

    /// <summary>
    /// From the start to the main menu as a player gets there: the intro skipped, Enter on the
    /// title, the storage device chosen.
    /// </summary>
    public void ToMainMenu()
    {
        RunUntil(() => Top<IntroScreen>() != null && Top<IntroScreen>().IsContentLoaded);
        Press(Keys.Enter);
        RunUntil(() => Top<TitleScreen>() != null && Top<TitleScreen>().IsContentLoaded);
        Press(Keys.Enter);
        RunUntil(() => Screens.GetScreenCount() == 1 && Top<MainMenuScreen>() != null && Top<MainMenuScreen>().IsActive());
    }

    /// <summary>
    /// A private field of the object, of its base types, or (given a type) a static one.
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            if (field != null)
            {
                return (T)field.GetValue(field.IsStatic ? null : target);
            }
        }

        throw new MissingFieldException(name);
    }

    public bool ExitRequested
    {
        get { return Field<bool>(Game, "_shouldExit"); }
    }

    /// <summary>
    /// Once the game has asked to exit, raises its exiting as MonoGame's loop does.
    /// </summary>
    public void Exit()
    {
        Assert.True(ExitRequested);
        typeof(Game).GetMethod("OnExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, new object[] { Game, new ExitingEventArgs() });
    }

    public T Top<T>() where T : GameScreen
    {
        GameScreen[] screens = Screens.GetScreens();
        return screens.Length > 0 ? screens[screens.Length - 1] as T : null;
    }

    public void Dispose()
    {
        // Loading threads still waiting on this game's device finish before it goes.
        for (int i = 0; i < 50; i++)
        {
            RunQueued.Invoke(null, null);
            Thread.Sleep(10);
        }

        Game.Dispose();
        Environment.SetEnvironmentVariable("AVOIDER_STORAGE", null);
    }
}
