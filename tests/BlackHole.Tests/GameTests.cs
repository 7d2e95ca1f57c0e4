/*
 * Runs the game's screen flow, spawning, firing and round endings against one shared Game1.
 * GameFixture builds that Game1 once, and xUnit hands it to every test in the "game" collection,
 * so GameMeta state left by one test is what the next test starts from. Most tests therefore begin
 * with ChangeGameState and then set counters or fields directly before calling the update method
 * under test. GeometryTests needs no game: it checks circle intersection and point rotation alone.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BlackHole.Tests;

/// <summary>One game for every game test: it needs a window, so the tests run under Xvfb.</summary>
public sealed class GameFixture : System.IDisposable
{
    /// <summary>
    /// RunOneFrame lets the game's startup and one update run before any test reads data. xUnit
    /// creates this fixture once for the collection and disposes it after the last test.
    /// </summary>
    public GameFixture()
    {
        Game = new Game1();
        Game.RunOneFrame();
    }

    public Game1 Game { get; }
    public void Dispose() => Game.Dispose();
}

/// <summary>
/// The name ties this definition to the [Collection("game")] classes. xUnit runs the tests of one
/// collection one after another, which the shared game needs.
/// </summary>
[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<GameFixture> { }

[Collection("game")]
public class GameTests
{
    readonly Game1 _game;
    readonly GameMeta _data;

    /// <summary>
    /// Every test instance gets the same fixture, so _data is one GameMeta shared by all tests, and
    /// changes made by one test carry over.
    /// </summary>
    public GameTests(GameFixture fixture) => _data = (_game = fixture.Game).data;

    [Fact]
    public void IntroOpensTheMenuAfterTheLastSplashFrame()
    {
        _data.ChangeGameState("Loading");
        _data.curIntroFrame = 34;
        _data.UpdateIntro();
        // The sleep puts 100 ms of real time between the two UpdateIntro calls. After the second
        // call the state must be Menu.
        Thread.Sleep(100);
        _data.UpdateIntro();
        Assert.Equal("Menu", _data.gameState);
    }

    [Fact]
    public void MenuButtonsChangeTheScreen()
    {
        // Buttons are used by index: 1 must open the credits, 2 must return to the menu and 0 must
        // start a round.
        _data.buttons[1].Click();
        Assert.Equal("ViewingCredits", _data.gameState);
        _data.buttons[2].Click();
        Assert.Equal("Menu", _data.gameState);
        _data.buttons[0].Click();
        Assert.Equal("Playing", _data.gameState);
        // A fresh round must give the player two turrets and no enemy ships.
        Assert.Equal(2, _data.player.turrets.Count);
        Assert.Empty(_data.enemyShips);

        // A click where the menu's Play button sits does not start a round from the credits.
        _data.ChangeGameState("ViewingCredits");
        // The fake click is a 2×2 rectangle placed 5 pixels inside the Play button's rectangle.
        _data.lastMouseClickPosition = new Rectangle(_data.buttons[0].rectangle.X + 5, _data.buttons[0].rectangle.Y + 5, 2, 2);
        // The click is dated one update before the current count, so the next UpdateGameMetaData
        // sees a recent click, yet the credits screen must ignore it.
        _data.lastMouseClickFrame = _data.totalUpdates - 1;
        _data.UpdateGameMetaData(new GameTime());
        Assert.Equal("ViewingCredits", _data.gameState);
    }

    [Fact]
    public void KeysPressedOnTheMenuBeforeAnyRoundDoNothing()
    {
        _data.ChangeGameState("Menu");
        // The player is null, as before any round. An update with W, D, Z and C held must leave
        // the state at Menu.
        _data.player = null;
        // The keys are held by putting them in the keyboard's own list of pressed keys.
        MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        object held = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        setKeys.Invoke(null, new object[] { new List<Keys> { Keys.W, Keys.D, Keys.Z, Keys.C } });
        try
        {
            _data.UpdateGameMetaData(new GameTime());
        }
        finally
        {
            setKeys.Invoke(null, new object[] { held });
        }
        Assert.Equal("Menu", _data.gameState);
    }

    [Fact]
    public void TurretFireSpendsPowerAndWaitsForItsInterval()
    {
        _data.ChangeGameState("Playing");
        int power = _data.player.powerLevel;
        Turret turret = _data.player.turrets[0];
        // A zero countdown readies the turret, so the first Fire should succeed. The second Fire
        // comes before the interval passes and must be refused, leaving one projectile and exactly
        // one point of power spent.
        turret.ticksUntilCanFire = 0;
        turret.Fire();
        turret.Fire();
        Assert.Single(turret.projectiles);
        Assert.Equal(power - 1, _data.player.powerLevel);
    }

    [Fact]
    public void DronesAndFrigatesSpawnWhenTheirCountdownsReachZero()
    {
        _data.ChangeGameState("Playing");
        // A countdown of 1 reaches zero on the next update and spawns exactly one drone. The drone
        // countdown must then restart at 464.
        _data.ticksUntilDroneSpawn = 1;
        _data.UpdateGameMetaData(new GameTime());
        Assert.Equal("Drone", Assert.Single(_data.enemyShips).shipType);
        // The frigate countdown is triggered the same way, and the frigate becomes the second
        // enemy after the drone.
        Assert.Equal(464, _data.ticksUntilDroneSpawn);
        _data.ticksUntilDroneFrigateSpawn = 1;
        _data.UpdateGameMetaData(new GameTime());
        Assert.Equal("DroneFrigate", _data.enemyShips[1].shipType);
    }

    [Fact]
    public void FrigateReachesAWaypointInsideItsTurningCircle()
    {
        _data.ChangeGameState("Playing");
        // The frigate is built directly, pointed at rotation 0, and has its turrets cleared so
        // that only its movement runs.
        var frigate = new Ship("DroneFrigate", new Vector2(600, 200), _game);
        frigate.rotation = 0;
        frigate.turrets.Clear();
        Vector2 waypoint = new Vector2(650, 330);
        frigate.droneFrigateTargetVector = waypoint;
        // The loop stops as soon as the waypoint changes, capped at 3000 updates. A frigate that
        // circles the point forever therefore fails the assertion instead of hanging the test.
        for (int i = 0; i < 3000 && frigate.droneFrigateTargetVector == waypoint; i++)
            frigate.UpdateShip();
        Assert.NotEqual(waypoint, frigate.droneFrigateTargetVector);
    }

    [Fact]
    public void PowerOf300WinsTheRound()
    {
        _data.ChangeGameState("Playing");
        // One UpdateShip with power at 300 must end the round as won and open the score screen.
        _data.player.powerLevel = 300;
        _data.player.UpdateShip();
        Assert.True(_data.gameIsWon);
        Assert.Equal("ViewingScoreScreen", _data.gameState);
    }

    [Fact]
    public void RunningOutOfPowerLosesTheRound()
    {
        _data.ChangeGameState("Playing");
        // One UpdateShip with negative power must end the round as lost and record "Out of Power"
        // as the cause.
        _data.player.powerLevel = -10;
        _data.player.UpdateShip();
        Assert.False(_data.gameIsWon);
        Assert.Equal("ViewingScoreScreen", _data.gameState);
        Assert.Equal("Out of Power", _data.player.causeOfDeath);
    }
}

public class GeometryTests
{
    [Fact]
    public void CirclesIntersectUpToTheSumOfTheirRadii()
    {
        // Radii 10 and 5 sum to 15. A centre exactly 15 away along x must count as intersecting,
        // while one 15.1 away along y must not.
        var a = new Circle(10, new Vector2(0, 0));
        Assert.True(a.IsIntersecting(new Circle(5, new Vector2(15, 0))));
        Assert.False(a.IsIntersecting(new Circle(5, new Vector2(0, -15.1f))));
    }

    [Fact]
    public void RotatingAPointTurnsItAboutTheOrigin()
    {
        // Rotating (12, 2) a quarter turn about (2, 2) turns the offset (10, 0) into (0, 10),
        // which gives (2, 12). Both coordinates are checked to 3 decimal places.
        Vector2 p = Utility.RotatePointAroundOrigin(new Vector2(12, 2), new Vector2(2, 2), MathHelper.PiOver2);
        Assert.Equal(2, p.X, 3);
        Assert.Equal(12, p.Y, 3);
    }
}
