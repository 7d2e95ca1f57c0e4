/*
 * Runs the game's screen flow, input, enemy spawning and list cleanup from one object that owns
 * the shared game state and loaded media. The constructor loads content and enters "Loading", and
 * UpdateGameMetaData is then meant to be called once per game update. It branches on the gameState
 * string to advance the intro, read keyboard and mouse, spawn enemies or count down the victory
 * sound. ChangeGameState is the one place where entering a state has side effects: entering
 * "Playing" rebuilds the level through InitializeGame and starts the music. Button presses and
 * clicks are found by comparing the current update count with the update count of the last held
 * mouse press.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BlackHole
{
    public class GameMeta
    {
        /// <summary>
        /// Spawn timers are counted in calls to SpawnEnemies, not in seconds; 1392 is three times
        /// 464, so every third drone spawn lands on the same update as a frigate spawn.
        /// </summary>
        private const int DRONE_SPAWN_INTERVAL = 464;
        private const int DRONE_FRIGATE_SPAWN_INTERVAL = 1392;
        private const int YOU_WIN_REPEATS = 5;

        /// <summary>
        /// Set on the first UpdateIntro call so the first 75 ms deadline is scheduled only once.
        /// </summary>
        private bool introIsStarted;
        /// <summary>
        /// Holds the previous update's mouseIsPressed so the button sound plays only on the update
        /// where a press starts.
        /// </summary>
        private bool mouseWasPressed;
        private int youWinRepeats;
        private Game1 game;
        /// <summary>
        /// Wall-clock deadline for the next intro frame, independent of GameTime.
        /// </summary>
        private DateTime nextUpdate;
        /// <summary>
        /// Stamped at the end of each UpdateGameMetaData call; FindFPS measures from it at the
        /// start of the next call.
        /// </summary>
        private DateTime lastUpdate;
        private SoundEffect backgroundMusic;
        private SoundEffect youWin;
        private SoundEffect buttonHover;
        private SoundEffectInstance backgroundMusicInstance;
        private SoundEffectInstance youWinInstance;

        /// <summary>
        /// Cleared by ResetInputStates and set again by HandlePlayerInput each update, so it is
        /// true only while the left button is held.
        /// </summary>
        public bool mouseIsPressed { get; set; }
        public bool gameIsWon { get; set; }
        public int ticksUntilDroneSpawn { get; set; }
        public int ticksUntilDroneFrigateSpawn { get; set; }
        public int totalUpdates { get; set; }
        public int curIntroFrame { get; set; }
        /// <summary>
        /// Value of totalUpdates on the most recent update with the left button held; a click is
        /// taken as the first update after that with the button up.
        /// </summary>
        public int lastMouseClickFrame { get; set; }
        public int playerKills { get; set; }
        public int framesPerSecond { get; set; }
        /// <summary>
        /// 1 below power level 100, 2 from 100 to 199, 4 from 200 up; SpawnEnemies sets it but does
        /// not read it when spawning.
        /// </summary>
        public int droneSpawnModifier { get; set; }
        public string gameState { get; set; } // "Loading", "Menu", "Playing", "ViewingCredits", "ViewingScoreScreen"
        public Rectangle lastMouseClickPosition { get; set; }
        public Rectangle curMouseRectangle { get; set; }
        public Random numGen { get; set; }
        public List<Texture2D> intro { get; set; }
        public List<Ship> enemyShips { get; set; }
        public List<Button> buttons { get; set; }
        public List<Vector2> droneSpawnPoints { get; set; }
        public List<Vector2> playerSpawnPoints { get; set; }
        public List<object> playerPowerUps { get; set; }
        public List<Effect> effectsList { get; set; }
        public Ship player { get; set; }
        public Texture2D backgroundTexture { get; set; }
        public Texture2D creditsTexture { get; set; }
        public SpriteFont font { get; set; }
        public BlackHole blackHole { get; set; }
        public BlackHolePlatform blackHolePlatform { get; set; }
        public SoundEffect droneExplosion { get; set; }
        public SoundEffect droneFrigateExplosion { get; set; }
        public SoundEffect projectileExplosion { get; set; }
        public SoundEffect projectileFire { get; set; }
        public SoundEffectInstance engineRunningInstance { get; set; }
        /// <summary>
        /// Stored only while in "Loading".
        /// </summary>
        public GameTime gameTime { get; set; }

        /// <summary>
        /// Loads all content through game.Content, so Game1's content manager must be ready before
        /// this runs; finishes by entering "Loading".
        /// </summary>
        public GameMeta(Game1 Game)
        {
            game = Game;
            
            // Font
            font = game.Content.Load<SpriteFont>("font");
            
            // Initialize Data Structures
            enemyShips = new List<Ship>();
            buttons = new List<Button>();
            droneSpawnPoints = new List<Vector2>();
            playerSpawnPoints = new List<Vector2>();
            playerPowerUps = new List<object>();
            effectsList = new List<Effect>();
            
            // Load Media Files
            backgroundTexture = game.Content.Load<Texture2D>("BackgroundTexture");
            creditsTexture = game.Content.Load<Texture2D>("CreditsTexture");
            
            backgroundMusic = game.Content.Load<SoundEffect>("BlackHoleBackground");
            backgroundMusicInstance = backgroundMusic.CreateInstance();
            // Both music instances loop, so they sound until Stop is called: by the M key or the
            // score screen for the background, and by the repeat count for the victory sound.
            backgroundMusicInstance.IsLooped = true;

            youWin = game.Content.Load<SoundEffect>("SoundEffectYouWin");
            youWinInstance = youWin.CreateInstance();
            youWinInstance.IsLooped = true;

            droneExplosion = game.Content.Load<SoundEffect>("SoundEffectDroneExplosion");
            droneFrigateExplosion = game.Content.Load<SoundEffect>("SoundEffectDroneFrigateExplosion");
            projectileExplosion = game.Content.Load<SoundEffect>("SoundEffectProjectileExplosion");
            projectileFire = game.Content.Load<SoundEffect>("SoundEffectProjectileFire");
            buttonHover = game.Content.Load<SoundEffect>("SoundEffectButtonHover");

            // Buttons
            buttons.Add(new Button("Play", new Vector2(250, 200), "Menu", game));
            // The fourth argument is the gameState where a button responds to presses and clicks;
            // the two "Menu" buttons share a position and are told apart only by that state.
            buttons.Add(new Button("Credits", new Vector2(250, 500), "Menu", game));
            buttons.Add(new Button("Menu", new Vector2(250, 700), "ViewingCredits", game));
            buttons.Add(new Button("Menu", new Vector2(250, 700), "ViewingScoreScreen", game));

            // Intro
            curIntroFrame = 0;
            intro = new List<Texture2D>();
            // Loads 35 splash frames, matching the 35 frames UpdateIntro steps through before
            // switching to "Menu".
            for (int i = 0; i < 35; i++)
            {
                intro.Add(game.Content.Load<Texture2D>(@"splash" + i));
            }
            
            // Level Objects
            droneSpawnPoints.Add(new Vector2(-30, -30));
            // Drone spawn points lie 30 units outside each corner of a square from 0 to 800, so
            // enemies enter from off the corners.
            droneSpawnPoints.Add(new Vector2(830, -30));
            droneSpawnPoints.Add(new Vector2(830, 830));
            droneSpawnPoints.Add(new Vector2(-30, 830));
            
            // These points are not used for the player in this class; InitializeGame places the
            // player at (100, 100).
            playerSpawnPoints.Add(new Vector2(50, 50));
            playerSpawnPoints.Add(new Vector2(750, 50));
            playerSpawnPoints.Add(new Vector2(750, 750));
            playerSpawnPoints.Add(new Vector2(50, 750));
            
            // Other
            numGen = new Random();
            // Set here and again in InitializeGame, so every new game waits a full interval before
            // its first spawn.
            ticksUntilDroneSpawn = DRONE_SPAWN_INTERVAL;
            ticksUntilDroneFrigateSpawn = DRONE_FRIGATE_SPAWN_INTERVAL;
            lastUpdate = DateTime.Now;
            ChangeGameState("Loading");
        }

        /// <summary>
        /// The state checks are separate ifs, not else-ifs, so a state change made inside one
        /// branch lets a later branch run in the same update: when UpdateIntro switches to "Menu",
        /// the menu input runs at once.
        /// </summary>
        public void UpdateGameMetaData(GameTime GameTime)
        {
            // Runs before anything else so it measures from the end of the previous update.
            FindFPS();
            
            // Loading
            if (gameState == "Loading")
            {
                this.gameTime = GameTime;
                UpdateIntro();
            }
            
            // Menu
            if (gameState == "Menu")
            {
                // The order matters: Reset saves the old press flag and clears states,
                // HandlePlayerInput refills them from the devices, and EvaluateMouseInput then
                // reads the fresh values.
                ResetInputStates();
                HandlePlayerInput();
                EvaluateMouseInput();
            }
            
            // Viewing Credits
            if (gameState == "ViewingCredits")
            {
                ResetInputStates();
                HandlePlayerInput();
                EvaluateMouseInput();
            }
            
            // Playing
            if(gameState == "Playing")
            {
                ResetInputStates();
                HandlePlayerInput();
                EvaluateMouseInput();

                // Effects are updated before CleanLists, so an effect that finishes in this update
                // is removed in the same update.
                SpawnEnemies();
                
                foreach (Effect effect in effectsList)
                {
                    effect.UpdateEffect();
                }
                
                // Clean effectsList, enemyShips and turret.projectiles
                CleanLists();
            }
           
            // Viewing Score Screen
            if (gameState == "ViewingScoreScreen")
            {
                // Counts updates spent on the score screen. Once they add up to YOU_WIN_REPEATS
                // plays of the looped victory sound, it is stopped. The counter is cleared again
                // only when InitializeGame runs.
                youWinRepeats++;
                // Worked example: with a 2-second victory sound and updates 1/60 s apart, the left
                // side reaches 10 seconds after 600 updates and the loop is stopped.
                if (youWinRepeats * game.TargetElapsedTime.TotalSeconds >= YOU_WIN_REPEATS * youWin.Duration.TotalSeconds) youWinInstance.Stop();
                ResetInputStates();
                HandlePlayerInput();
                EvaluateMouseInput();
            }
            
            // Incremented after input handling, so lastMouseClickFrame holds the count from before
            // this increment, and the next update sees it as totalUpdates - 1.
            totalUpdates++;
            lastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Steps through the splash frames by wall-clock time at one frame per 75 ms, about 2.6
        /// seconds for 35 frames; at most one frame is added per call, so slow updates stretch the
        /// intro.
        /// </summary>
        public void UpdateIntro()
        {
            if (curIntroFrame == 0 && ! introIsStarted)
            {
                nextUpdate = DateTime.Now.AddMilliseconds(75);
                introIsStarted = true;
            }
            // The deadline is rescheduled from the current time rather than from the old deadline,
            // so time lost to a late update is not made up.
            if (DateTime.Now.CompareTo(nextUpdate) >= 0)
            {
                curIntroFrame++;
                nextUpdate = DateTime.Now.AddMilliseconds(75);
            }
            // Reaching 35 switches to "Menu"; the next call's state check then skips the intro.
            if (curIntroFrame >= 35)
            {
                ChangeGameState("Menu");
            }
        }

        /// <summary>
        /// Every button goes back to "rested" each update, and EvaluateMouseInput then sets
        /// "pressed" or "hovered" again from the new input.
        /// </summary>
        private void ResetInputStates()
        {
            foreach(Button button in buttons)
            {
                button.buttonState = "rested";
            }
            // Copy before clearing; without it the press-start check for the button sound would
            // always see false.
            mouseWasPressed = mouseIsPressed;
            mouseIsPressed = false;
        }

        /// <summary>
        /// Reads devices directly each update; ship controls do nothing until InitializeGame has
        /// created a player.
        /// </summary>
        private void HandlePlayerInput()
        {
            KeyboardState kb = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();

            // Mouse
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                // Rewritten on every held update, so when the button is let go this holds the last
                // held position, and that position decides which button is clicked.
                lastMouseClickPosition = new Rectangle(mouse.X, mouse.Y, 2, 2);
                lastMouseClickFrame = this.totalUpdates;
                mouseIsPressed = true;
            }
            
            // Forward
            if (kb.IsKeyDown(Keys.W) && player != null)
            {
                // W lowers shipVelocity and S raises it; the labels say W is forward, so the sign
                // convention lives in Ship.
                player.shipVelocity -= 0.005f;
            }
            
            // Rotate Left
            if (kb.IsKeyDown(Keys.A) && player != null)
            {
                player.rotation -= 0.01f;
            }
            
            // Backward
            if (kb.IsKeyDown(Keys.S) && player != null)
            {
                player.shipVelocity += 0.005f;
            }
            
            // Rotate Right
            if (kb.IsKeyDown(Keys.D) && player != null)
            {
                player.rotation += 0.01f;
            }
            
            // Turret 'Z'
            if (kb.IsKeyDown(Keys.Z) && player != null)
            {
                // Z and X index the first two turrets without a count check. The player ship is
                // expected to always carry at least two.
                player.turrets[0].Fire();
            }
            
            // Turret 'X'
            if (kb.IsKeyDown(Keys.X) && player != null)
            {
                player.turrets[1].Fire();
            }
            
            // Turret 'C'
            if (kb.IsKeyDown(Keys.C) && player != null)
            {
                // The third and fourth slots are used only when the ship carries that many turrets;
                // the player ship is built with two.
                if(player.turrets.Count > 2)
                    player.turrets[2].Fire();
            }
            
            // Turret 'V'
            if (kb.IsKeyDown(Keys.V) && player != null)
            {
                if (player.turrets.Count > 3)
                    player.turrets[3].Fire();
            }
            
            // Silence Background
            if (kb.IsKeyDown(Keys.M))
            {
                // Only stops the instance; entering "Playing" again calls Play and restarts it.
                this.backgroundMusicInstance.Stop();
            }

            // Update Rectangle position with current mouse position
            curMouseRectangle = new Rectangle(mouse.X, mouse.Y, 2, 2);
        }

        /// <summary>
        /// In the screen states, a held button over a control shows "pressed", and the update after
        /// release calls Click on the button under the last held position; all other updates mark
        /// buttons under the cursor as "hovered".
        /// </summary>
        private void EvaluateMouseInput()
        {
            // Menu
            if (gameState == "Menu" ||
                gameState == "Loading" ||
                gameState == "ViewingCredits" ||
                gameState == "ViewingScoreScreen")
            {
                // Change State of Buttons
                if (mouseIsPressed)
                {
                    foreach (Button button in buttons)
                    {
                        // lastMouseClickPosition and curMouseRectangle are 2×2 rectangles at the
                        // cursor, so Intersects acts as a point-in-button test. Only buttons on the
                        // current screen react, and the sound plays once when the press begins.
                        if (button.rectangle.Intersects(lastMouseClickPosition) && button.gameStateAvailable == gameState)
                        {
                            button.buttonState = "pressed";
                            if (!mouseWasPressed) buttonHover.Play();
                        }
                    }
                }

                // Main Menu Buttons - Mouse Click
                if (totalUpdates - 1 == lastMouseClickFrame && ! mouseIsPressed)
                {
                    // Runs on one update per click: while held, lastMouseClickFrame tracks each
                    // update, so only the first update after release matches totalUpdates - 1.
                    foreach (Button button in buttons)
                    {
                        if (button.rectangle.Intersects(lastMouseClickPosition) && button.gameStateAvailable == gameState)
                        {
                            button.Click();
                        }
                    }
                }

                // Main Menu Buttons - Hover
                else
                {
                    // Unlike press and click, this loop does not check gameStateAvailable.
                    foreach (Button button in buttons)
                    {
                        if (button.rectangle.Intersects(curMouseRectangle))
                        {
                            button.buttonState = "hovered";
                        }
                    }
                }
            }

            // Playing
            if (gameState == "Playing")
            {
                if (mouseIsPressed)
                {
                    // Fire all turrets from mouse press
                    foreach (Turret turret in player.turrets)
                    {
                        // Holding the left mouse button fires every player turret on each update;
                        // in "Playing" the player is always set, because entering that state runs
                        // InitializeGame first.
                        turret.Fire();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh level each time "Playing" is entered: new player, black hole, platform
        /// and empty lists, so ships, effects and power-ups from a previous game are dropped.
        /// </summary>
        private void InitializeGame()
        {
            // Objects
            player = new Ship("Player", new Vector2(100, 100), game);
            // The objects receive the game instance; playerKills, totalUpdates and the buttons are
            // not reset here.
            blackHole = new BlackHole(game);
            blackHolePlatform = new BlackHolePlatform(game);
            enemyShips = new List<Ship>();
            droneSpawnPoints = new List<Vector2>();
            playerSpawnPoints = new List<Vector2>();
            playerPowerUps = new List<object>();
            effectsList = new List<Effect>();
            
            // Level Objects
            droneSpawnPoints.Add(new Vector2(-30, -30));
            droneSpawnPoints.Add(new Vector2(830, -30));
            droneSpawnPoints.Add(new Vector2(830, 830));
            droneSpawnPoints.Add(new Vector2(-30, 830));
            
            playerSpawnPoints.Add(new Vector2(50, 50));
            playerSpawnPoints.Add(new Vector2(750, 50));
            playerSpawnPoints.Add(new Vector2(750, 750));
            playerSpawnPoints.Add(new Vector2(50, 750));
            
            // Misc
            ticksUntilDroneSpawn = DRONE_SPAWN_INTERVAL;
            ticksUntilDroneFrigateSpawn = DRONE_FRIGATE_SPAWN_INTERVAL;
            gameIsWon = false;
            // Clears the score-screen counter so the next victory plays its sound for the full
            // repeat count again.
            youWinRepeats = 0;
        }

        /// <summary>
        /// Counts both timers down once per "Playing" update and adds a ship at a random corner
        /// when a timer reaches zero, then resets it to its full interval.
        /// </summary>
        private void SpawnEnemies()
        {
            // Decremented before the test, so with a start value of 464 the first drone appears on
            // the 464th update.
            --ticksUntilDroneSpawn;
            --ticksUntilDroneFrigateSpawn;

            if (player.powerLevel < 100) droneSpawnModifier = 1;
            if (player.powerLevel >= 100 && player.powerLevel < 200) droneSpawnModifier = 2;
            if (player.powerLevel >= 200) droneSpawnModifier = 4;

            // The test is for exactly zero; the reset right after keeps the counter from going
            // below zero in this method.
            if (ticksUntilDroneSpawn == 0)
            {
                // Random.Next(0, 4) returns 0 to 3, one of the four corner spawn points.
                enemyShips.Add(new Ship("Drone", droneSpawnPoints[numGen.Next(0, 4)], game));
                ticksUntilDroneSpawn = DRONE_SPAWN_INTERVAL;
            }
            
            if (ticksUntilDroneFrigateSpawn == 0)
            {
                enemyShips.Add(new Ship("DroneFrigate", droneSpawnPoints[numGen.Next(0, 4)], game));
                ticksUntilDroneFrigateSpawn = DRONE_FRIGATE_SPAWN_INTERVAL;
            }
        }

        /// <summary>
        /// Estimates frames per second from the wall-clock gap since the previous update, truncated
        /// to whole milliseconds.
        /// </summary>
        private void FindFPS()
        {
            // The negated difference is now minus lastUpdate; for example a 16 ms gap gives 1000 /
            // 16 = 62.
            int updateRate = (int)-(lastUpdate - DateTime.Now).TotalMilliseconds;

            // More than 1 second between updates
            if (updateRate >= 1000) framesPerSecond = 1;

            // 'Zero' updates
            else if (updateRate != 0)
            {
                // 1 frame per updateRate milliseconds
                // ~56ms = ~17fps
                framesPerSecond = 1000 / updateRate;
            }

            // 'Zero' milliseconds since last update
            else
            {
                // A gap under 1 ms truncates to 0; this fixed value takes the place of a division
                // by zero.
                framesPerSecond = 9999;
            }
        }
        
        /// <summary>
        /// Each loop removes by index and steps i back one, so the element shifted into the freed
        /// slot is checked too; removing inside a foreach over the same list would throw.
        /// </summary>
        private void CleanLists()
        {
            for (int i = 0; i < enemyShips.Count; i++)
            {
                if (enemyShips[i].isDead)
                {
                    enemyShips.RemoveAt(i);
                    --i;
                }
            }

            for (int i = 0; i < effectsList.Count; i++)
            {
                if (effectsList[i].effectFinished)
                {
                    effectsList.RemoveAt(i);
                    --i;
                }
            }
            
            // Remove projectiles that have completed their lifetime
            foreach (Turret turret in player.turrets)
            {
                // The player's turret lists are swept even though the player ship is not removed
                // here.
                for (int i = 0; i < turret.projectiles.Count; i++)
                {
                    if (turret.projectiles[i].isDestroyed)
                    {
                        turret.projectiles.RemoveAt(i);
                        --i;
                    }
                }
            }
            
            // Remove projectiles for blackHolePlatform
            foreach (Turret turret in blackHolePlatform.turrets)
            {
                for (int i = 0; i < turret.projectiles.Count; i++)
                {
                    if (turret.projectiles[i].isDestroyed)
                    {
                        turret.projectiles.RemoveAt(i);
                        --i;
                    }
                }
            }
            
            
            // Only frigates have their turret projectiles swept; ships of other types are skipped.
            foreach (Ship ship in enemyShips)
            {
                if (ship.shipType == "DroneFrigate")
                {
                    foreach (Turret turret in ship.turrets)
                    {
                        for (int i = 0; i < turret.projectiles.Count; i++)
                        {
                            if (turret.projectiles[i].isDestroyed)
                            {
                                turret.projectiles.RemoveAt(i);
                                --i;
                            }
                        }
                    }
                }
            }
        }

        public void ChangeGameState(string GameStateTo)
        {
            // The side effects run before gameState changes, so InitializeGame has built the level
            // before any branch sees "Playing"; "Menu" and "ViewingCredits" change only the
            // string.
            switch (GameStateTo)
            {
                case "Loading":
                    backgroundTexture = game.Content.Load<Texture2D>("BackgroundTexture");
                    break;
                // Play restarts the looped background music for each new game.
                case "Playing":
                    InitializeGame();
                    backgroundMusicInstance.Play();
                    break;
                // The background music is stopped and the looped victory sound started;
                // UpdateGameMetaData later stops the victory sound by counting updates.
                case "ViewingScoreScreen":
                    backgroundMusicInstance.Stop();
                    youWinInstance.Play();
                    break;
            }
            // Any string is accepted; a name that matches no branch in UpdateGameMetaData leaves
            // the game with no input handling or updates.
            gameState = GameStateTo;
        }
    }
}
