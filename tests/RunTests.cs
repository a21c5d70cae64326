/*
 * Plays the first world through a GameDriver: level select, the map turned into physics bodies and
 * tile grids, driving, bomb waves, damage and pickups, death and restart, the pause menu and the
 * boost charge. StartFirstWorld brings each test to the point where the buggy can move. Checks
 * then read state through GameplayScreen's static Player and CurrentMap, NetworkScoreComponent's
 * static score and target, and private pools reached by reflection. Buggy and bubble positions are
 * in pixels and are divided by 16 wherever a physics or pool call takes world units.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Avoider;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

public sealed class RunTests
{
    /// <summary>
    /// Play on the main menu, A on the first world, A again once the pause overlay is in, then the
    /// buggy's two-second start delay.
    /// </summary>
    private static GameplayScreen StartFirstWorld(GameDriver driver)
    {
        driver.ToMainMenu();
        driver.Press(Keys.Enter);
        driver.RunUntil(() => driver.Top<LevelSelectScreen>() != null && driver.Top<LevelSelectScreen>().IsContentLoaded);
        driver.Press(Keys.A);
        driver.RunUntil(() => driver.Top<GameplayScreen>() != null && driver.Top<GameplayScreen>().IsContentLoaded);
        // The gameplay screen is captured before the pause overlay is dismissed and returned once
        // the start delay has run out.
        GameplayScreen run = driver.Top<GameplayScreen>();
        driver.Run(1.2f);
        driver.Press(Keys.A);
        driver.Run(3.2f);
        return run;
    }

    [Fact]
    public void LevelSelectClampsAndBackReturnsToTheMenu()
    {
        using (GameDriver driver = new GameDriver())
        {
            driver.ToMainMenu();
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<LevelSelectScreen>() != null && driver.Top<LevelSelectScreen>().IsContentLoaded);
            LevelSelectScreen select = driver.Top<LevelSelectScreen>();

            // Left at 0 stays 0 and three Rights stop at 2, so the index clamps to the three
            // worlds 0 to 2.
            driver.Press(Keys.Left);
            Assert.Equal(0, GameDriver.Field<int>(select, "mIndex"));
            for (int i = 0; i < 3; i++)
            {
                driver.Press(Keys.Right);
            }
            Assert.Equal(2, GameDriver.Field<int>(select, "mIndex"));

            driver.Press(Keys.B);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null);

            // Unloaded before its loader has made the lists, as a sign-out can do.
            new LevelSelectScreen().UnloadContent();
        }
    }

    [Fact]
    public void FirstWorldLoadsItsMapIntoBodiesTileGridsAndMusic()
    {
        using (GameDriver driver = new GameDriver())
        {
            GameplayScreen run = StartFirstWorld(driver);

            // This map has one terrain grid; each wall's centre, divided by 16 into world units,
            // must hit a body, so every collision rectangle became a physics body.
            Assert.Single(GameDriver.Field<List<TileGrid>>(run, "_terrainTileGrids"));
            foreach (BombAvoiderData.CollisionRectangleObject wall in GameplayScreen.CurrentMap.CollisionRectangleObjects)
            {
                Assert.NotNull(Physics.World.TestPoint(wall.CollisionRectangle.Center.ToVector2() / 16f));
            }
            // Before any driving the buggy sits exactly on the map's first spawn point.
            Assert.Equal(GameplayScreen.CurrentMap.SpawnMapPositions[0].MapPosition, GameplayScreen.Player.GetPixelPosition());
            // Music can start after the screen does, so up to five seconds are allowed for the
            // player to report Playing.
            driver.RunUntil(() => MediaPlayer.State == MediaState.Playing, 5f);
        }
    }

    [Fact]
    public void DrivingMovesTheBuggyAndWallsStopIt()
    {
        using (GameDriver driver = new GameDriver())
        {
            StartFirstWorld(driver);
            Vector2 start = GameplayScreen.Player.GetPixelPosition();

            // E drives forward; after one second the buggy has speed and has moved more than 16
            // pixels, one world unit.
            driver.Hold(Keys.E, true);
            driver.Run(1f);
            Assert.True(GameplayScreen.Player.GetSpeedMph() > 0);
            Assert.True(Vector2.Distance(start, GameplayScreen.Player.GetPixelPosition()) > 16f);

            // Twenty seconds of throttle would carry the buggy far off without walls, so ending
            // inside the map's pixel area, tiles times tile size, shows the walls stopped it.
            driver.Run(20f);
            driver.Hold(Keys.E, false);
            Rectangle inside = new Rectangle(0, 0, GameplayScreen.CurrentMap.MapDimensions.X * GameplayScreen.CurrentMap.TileSize.X,
                GameplayScreen.CurrentMap.MapDimensions.Y * GameplayScreen.CurrentMap.TileSize.Y);
            Assert.True(inside.Contains(GameplayScreen.Player.GetPixelPosition()));
        }
    }

    [Fact]
    public void WavesRaiseTheScoreAndAddBombs()
    {
        using (GameDriver driver = new GameDriver())
        {
            GameplayScreen run = StartFirstWorld(driver);
            BubbleCollection bombs = GameDriver.Field<BubbleCollection>(run, "_bubbles");

            // The first wave lifts the score to 1 within ten seconds with exactly one bomb, and it
            // is active; by score 2 there are two bombs.
            driver.RunUntil(() => NetworkScoreComponent.GetScore() == 1, 10f);
            Assert.Single(bombs);
            Assert.Equal(1, bombs.ActiveCount);

            driver.RunUntil(() => NetworkScoreComponent.GetScore() == 2, 35f);
            Assert.Equal(2, bombs.Count);
            Assert.True(NetworkScoreComponent.GetTarget() >= 0);
        }
    }

    [Fact]
    public void BlastsHurtTheBuggyAndPickupsHealItUpTo100()
    {
        using (GameDriver driver = new GameDriver())
        {
            GameplayScreen run = StartFirstWorld(driver);
            Buggy buggy = GameplayScreen.Player;

            // A pool body spawned on the buggy, in world units, damages it; the health after that
            // hit is the baseline for the bubble check.
            GameDriver.Field<BodyPool>(run, "_bodies").Spawn(buggy.GetPixelPosition() / 16f);
            driver.RunUntil(() => buggy.Health < 100f, 3f);
            float afterShard = buggy.Health;

            // Bubbles take pixel positions, so this blast goes off 40 pixels to the right and must
            // lower health further while the buggy stays active.
            GameDriver.Field<BubbleCollection>(run, "_bubbles").Spawn(buggy.GetPixelPosition() + new Vector2(40f, 0f));
            driver.RunUntil(() => buggy.Health < afterShard, 3f);
            Assert.True(buggy.IsActive);

            // From 40, one pickup heals to 90, 50 each, and a second stops at 100 rather than 140.
            buggy.Health = 40f;
            CollisionBurstPool pickups = GameDriver.Field<CollisionBurstPool>(run, "_collisionBursts");
            pickups.SpawnAt(buggy.GetPixelPosition() / 16f);
            driver.RunUntil(() => buggy.Health == 90f, 3f);
            pickups.SpawnAt(buggy.GetPixelPosition() / 16f);
            driver.RunUntil(() => buggy.Health == 100f, 3f);
        }
    }

    [Fact]
    public void DeathAddsTheRecordOpensTheResultsAndXRestarts()
    {
        using (GameDriver driver = new GameDriver())
        {
            GameplayScreen run = StartFirstWorld(driver);
            // Setting the target to 12 makes 12 the score the death records.
            NetworkScoreComponent.SetTarget(12);

            // An impact of 150 along x ends the run; after the results menu opens, one more 0.1
            // second lets the record and effects finish before the checks.
            GameplayScreen.Player.ApplyImpact(new Vector2(150f, 0f));
            driver.RunUntil(() => NetworkScoreComponent.IsMenuOpen, 8f);
            driver.Run(0.1f);

            Assert.False(GameplayScreen.Player.IsActive);
            Assert.True(GameDriver.Field<bool>(run, "_isNewHighScore"));
            // The top record is the new 12 with the first world's full name as its details, and it
            // was flagged as a new high score.
            ScoreEntry record = NetworkScoreComponent.Instance.GetRecordPage(true, 1)[0];
            Assert.Equal(12, record.Score);
            Assert.Equal("World_Museo Internationale di Scienza Forensi di Roma", record.Details);
            SparkPool sparks = GameDriver.Field<SparkPool>(run, "_sparks");
            // The spark pool has entries, yet all of them have died out by now.
            Assert.NotEmpty(sparks);
            Assert.DoesNotContain(sparks, spark => spark.IsActive);

            // X restarts at once, with no frames run in between: results closed, buggy active at
            // full health, score back to 0.
            driver.Press(Keys.X);
            Assert.False(NetworkScoreComponent.IsMenuOpen);
            Assert.True(GameplayScreen.Player.IsActive);
            Assert.Equal(100f, GameplayScreen.Player.Health);
            Assert.Equal(0, NetworkScoreComponent.GetScore());
        }
    }

    [Fact]
    public void PauseMenuResumesRestartsAndExitsToTheMainMenu()
    {
        using (GameDriver driver = new GameDriver())
        {
            StartFirstWorld(driver);
            Func<PauseMenuScreen> pause = () => driver.Top<PauseMenuScreen>();

            // Enter during play opens pause; once it is fully in, Enter on the first entry
            // resumes.
            driver.Press(Keys.Enter);
            driver.RunUntil(() => pause() != null && pause().GetTransitionPosition() == 0f);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<GameplayScreen>() != null);

            Buggy before = GameplayScreen.Player;
            driver.Press(Keys.Enter);
            driver.RunUntil(() => pause() != null && pause().GetTransitionPosition() == 0f);
            // The second entry restarts, which replaces the static Player with a new Buggy.
            driver.Press(Keys.Down);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<GameplayScreen>() != null);
            Assert.NotSame(before, GameplayScreen.Player);

            driver.Press(Keys.Enter);
            driver.RunUntil(() => pause() != null && pause().GetTransitionPosition() == 0f);
            // The third entry asks for confirmation, and accepting it ends on an active main menu.
            driver.Press(Keys.Down);
            driver.Press(Keys.Down);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<MessageBoxScreen>() != null && driver.Top<MessageBoxScreen>().GetTransitionPosition() == 0f);
            driver.Press(Keys.Enter);
            driver.RunUntil(() => driver.Top<MainMenuScreen>() != null && driver.Top<MainMenuScreen>().IsActive());
        }
    }

    [Fact]
    public void BoostNeedsAFullChargeThenWaitsOutItsCooldown()
    {
        using (GameDriver driver = new GameDriver())
        {
            StartFirstWorld(driver);
            Buggy buggy = GameplayScreen.Player;

            // Holding X for half a second without a full charge leaves hardBoostEffect off.
            driver.Hold(Keys.X, true);
            driver.Run(0.5f);
            Assert.False(GameDriver.Field<bool>(buggy, "hardBoostEffect"));

            // With the charge forced full and E held as well, boost starts within 0.2 seconds;
            // after X is released the charge drains to 0 and one more frame clears the effect.
            buggy.boostCharge = 1f;
            driver.Hold(Keys.E, true);
            driver.Run(0.2f);
            Assert.True(GameDriver.Field<bool>(buggy, "hardBoostEffect"));
            driver.Hold(Keys.X, false);
            driver.RunUntil(() => buggy.boostCharge == 0f, 10f);
            driver.Frame(1f / 30f);
            Assert.False(GameDriver.Field<bool>(buggy, "hardBoostEffect"));

            // Cooldown: the charge stays at 0 for 2.5 seconds, and one second later it has only
            // begun to refill, between 0 and 0.05.
            driver.Run(2.5f);
            Assert.Equal(0f, buggy.boostCharge);
            driver.Run(1f);
            Assert.True(buggy.boostCharge > 0f && buggy.boostCharge < 0.05f);
            driver.Hold(Keys.E, false);
        }
    }
}
