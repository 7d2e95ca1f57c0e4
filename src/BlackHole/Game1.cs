/*
 * Runs the game loop for an 800 by 800 window, with all game state held in a GameMeta object built
 * during content loading. Each Update first lets that object advance itself, then steps the
 * platform, the player and every enemy ship, but only while its state string reads "Playing". Draw
 * compares the same state string against fixed names to choose what to paint. It layers
 * full-window textures, sprites, bars and text in one sprite batch, then paints the buttons whose
 * state name matches the current state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BlackHole
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        
        /// <summary>
        /// Update and Draw both read this without a null check, so they rely on LoadContent having
        /// created it before the first frame.
        /// </summary>
        public GameMeta data;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        GraphicsDevice device;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // The 800 by 800 back buffer matches the full-window rectangles hard-coded throughout
            // Draw, so changing the size here also means changing those.
            graphics.PreferredBackBufferHeight = 800;
            graphics.PreferredBackBufferWidth = 800;
            IsMouseVisible = true;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The base call is what triggers LoadContent, so data exists before the first Update.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            device = graphics.GraphicsDevice;

            // Created here rather than in the constructor because the graphics device is only
            // ready once LoadContent runs.
            data = new GameMeta(this);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // GameMeta's own update runs in every state, while the objects below are stepped only
            // during Playing and stay frozen otherwise.
            data.UpdateGameMetaData(gameTime);
            if (data.gameState == "Playing")
            {
                data.blackHolePlatform.UpdatePlatform();
                data.player.UpdateShip();

                foreach (Ship curShip in data.enemyShips)
                {
                    curShip.UpdateShip();
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Begin with no arguments uses deferred sorting, and every sprite below passes layer
            // depth 0, so later draws cover earlier ones; the order of the blocks below is the
            // layering.
            spriteBatch.Begin();

            // These are separate ifs rather than an else chain, but each compares against a
            // different name, so only one state block matches a given state string.
            if (data.gameState == "ViewingCredits")
            {
                spriteBatch.Draw(data.creditsTexture, new Rectangle(0, 0, 800, 800), Color.White);
            }

            if (data.gameState == "ViewingScoreScreen")
            {
                spriteBatch.Draw(data.backgroundTexture, new Rectangle(0, 0, 800, 800), Color.White);
                if (data.gameIsWon == true)
                {
                    // ContentManager caches assets by name, so after the first frame this
                    // per-frame Load returns the already-loaded texture.
                    spriteBatch.Draw(Content.Load<Texture2D>("YouWin"), new Rectangle(0, 0, 800, 800), Color.White);
                }
                else
                {
                    spriteBatch.Draw(Content.Load<Texture2D>("YouLose"), new Rectangle(0, 0, 800, 800), Color.White);
                    // The cause text is appended directly after the colon with no space added.
                    spriteBatch.DrawString(data.font, "Cause of Death:" + data.player.causeOfDeath, new Vector2(100, 600), Color.White);
                }
            }

            if (data.gameState == "Loading")
            {
                spriteBatch.Draw(data.backgroundTexture, new Rectangle(0, 0, 800, 800), Color.White);
                // The current intro frame is drawn over the background; curIntroFrame must stay
                // within the bounds of the intro collection.
                spriteBatch.Draw(data.intro[data.curIntroFrame], new Rectangle(0, 0, 800, 800), Color.White);
            }

            if (data.gameState == "Menu")
            {
                spriteBatch.Draw(data.backgroundTexture, new Rectangle(0, 0, 800, 800), Color.White);
                spriteBatch.DrawString(data.font, "Black Hole", new Vector2(300, 100), Color.Red);
            }

            if (data.gameState == "Playing")
            {
                spriteBatch.Draw(data.backgroundTexture, new Vector2(0, 0), Color.White);
                spriteBatch.Draw(data.player.texture, data.player.location, data.player.sourceRectangle, Color.White, data.player.rotation, data.player.textureOrigin, 1f, new SpriteEffects(), 0);

                foreach (Ship curShip in data.enemyShips)
                {
                    spriteBatch.Draw(curShip.texture, curShip.location, curShip.sourceRectangle, Color.White, curShip.rotation, curShip.textureOrigin, 1f, new SpriteEffects(), 0);
                    foreach (Turret curTur in curShip.turrets)
                    {
                        spriteBatch.Draw(curTur.texture, curTur.location, curTur.sourceRectangle, Color.White, curTur.rotation, curTur.textureOrigin, 1f, new SpriteEffects(), 0);
                        foreach (Projectile curProj in curTur.projectiles)
                        {
                            spriteBatch.Draw(curProj.texture, curProj.location, curProj.sourceRectangle, Color.White, curProj.rotation, curProj.textureOrigin, 1f, new SpriteEffects(), 0);
                        }
                    }
                    // Each enemy's power level is written 30 pixels above its location.
                    spriteBatch.DrawString(data.font, curShip.powerLevel.ToString(), curShip.location + new Vector2(0, -30), Color.Teal);
                }

                foreach (Turret curTur in data.player.turrets)
                {
                    // Player turrets are placed at rotatedLocation, while enemy and platform
                    // turrets use location.
                    spriteBatch.Draw(curTur.texture, curTur.rotatedLocation, curTur.sourceRectangle, Color.White, curTur.rotation, curTur.textureOrigin, 1f, new SpriteEffects(), 0);
                    foreach (Projectile curProj in curTur.projectiles)
                    {
                        spriteBatch.Draw(curProj.texture, curProj.location, curProj.sourceRectangle, Color.White, curProj.rotation, curProj.textureOrigin, 1f, new SpriteEffects(), 0);
                    }
                }
                

                spriteBatch.Draw(data.blackHole.texture, data.blackHole.circle.center, data.blackHole.sourceRectangle, Color.White, data.blackHole.rotation, data.blackHole.origin, 1f, new SpriteEffects(), 0);
                // The platform is placed by the top-left corner of its rectangle and rotated about
                // its texture origin.
                spriteBatch.Draw(data.blackHolePlatform.texture, new Vector2(data.blackHolePlatform.rectangle.X, data.blackHolePlatform.rectangle.Y),
                                      data.blackHolePlatform.sourceRectangle, Color.White, data.blackHolePlatform.rotation, data.blackHolePlatform.textureOrigin, 1f, new SpriteEffects(), 0);

                foreach (Turret curTur in data.blackHolePlatform.turrets)
                {
                    spriteBatch.Draw(curTur.texture, curTur.location, curTur.sourceRectangle, Color.White, curTur.rotation, curTur.textureOrigin, 1f, new SpriteEffects(), 0);
                    foreach (Projectile curProj in curTur.projectiles)
                    {
                        spriteBatch.Draw(curProj.texture, curProj.location, curProj.sourceRectangle, Color.White, curProj.rotation, curProj.textureOrigin, 1f, new SpriteEffects(), 0);
                    }
                }
                

                // The energy bar grows outward from x 150, one pixel per two power. For power 10,
                // this loop draws at x 150 to 155 and the next at x 150 down to 146, so the
                // 20-pixel squares cover x 146 to 175.
                for (int i = 0; i <= data.player.powerLevel / 2; i++)
                    spriteBatch.Draw(Content.Load<Texture2D>("EnergyBar"), new Rectangle(150 + i, 780, 20, 20), Color.White);
                for (int i = 0; i < data.player.powerLevel / 2; i++)
                    spriteBatch.Draw(Content.Load<Texture2D>("EnergyBar"), new Rectangle(150 - i, 780, 20, 20), Color.White);

                // One 1-pixel column per hundredth of speed, starting at x 404. For a velocity of
                // -0.5, i runs 0 to 50, giving 51 columns at x 404 to 454.
                for (int i = 0; i <= (int)Math.Abs(data.player.shipVelocity * 100); i++)
                   spriteBatch.Draw(Content.Load<Texture2D>("EnginePowerBar"), new Rectangle(i + 404, 780, 1, 20), Color.White);

                // Drawn after the bar so the holder frame sits on top; it spans x 400 to 605.
                spriteBatch.Draw(Content.Load<Texture2D>("EnginePowerBarHolder"), new Rectangle(400, 780, 206, 20), Color.White);

                // Effects are drawn after the bars, so they cover them, and always use rotation 0.
                foreach (Effect curEffect in data.effectsList)
                {
                    spriteBatch.Draw(curEffect.texture, curEffect.location, curEffect.sourceRectangle, Color.White, 0f, curEffect.textureOrigin, 1f, new SpriteEffects(), 0);
                }

                spriteBatch.DrawString(data.font,"Power: "+data.player.powerLevel+"/300",new Vector2(0,730), Color.Yellow);
                spriteBatch.DrawString(data.font, "Power Gain: " + data.player.powerLevelGain.ToString()+" in " +data.player.ticksUntilPowerGain/data.framesPerSecond+"s", new Vector2(0, 710), Color.Yellow);
                // Velocity is rounded before doubling and taking the absolute value. For -1.6, the
                // steps are -2, then -4, so the label shows 4. Math.Round's default to-even
                // rounding sends 0.5 to 0.
                spriteBatch.DrawString(data.font, "Power Loss: " +((int)Math.Abs(Math.Round(data.player.shipVelocity)*2)).ToString() + " in " + data.player.ticksUntilPowerLoss/data.framesPerSecond+"s", new Vector2(0, 690), Color.Yellow);
                // Shows the speed magnitude rounded to two decimals.
                spriteBatch.DrawString(data.font, "EnginePower:"+Math.Round(Math.Abs(data.player.shipVelocity),2), new Vector2(400, 730), Color.Teal);

                spriteBatch.DrawString(data.font, "FPS: " + data.framesPerSecond, new Vector2(530,40), Color.Red);
                // Integer division converts the countdowns from ticks to whole seconds, so the
                // fraction is dropped.
                spriteBatch.DrawString(data.font, "Drone Incoming In: " + data.ticksUntilDroneSpawn / data.framesPerSecond + "s", new Vector2(530, 20), Color.Red);
                spriteBatch.DrawString(data.font, "Drone Frigate Incoming In: " + data.ticksUntilDroneFrigateSpawn / data.framesPerSecond + "s", new Vector2(450, 0), Color.Red);
            }
            

            // Buttons are drawn in every state after that state's content, so they appear on top
            // of it.
            foreach (Button curButton in data.buttons)
            {
                if (curButton.gameStateAvailable == data.gameState)
                {
                    // A buttonState other than these three strings draws nothing for that button.
                    switch (curButton.buttonState)
                    {
                        case "pressed":
                            spriteBatch.Draw(curButton.texturePressed, curButton.rectangle, Color.White);
                            break;
                        case "hovered":
                            spriteBatch.Draw(curButton.textureHovered, curButton.rectangle, Color.White);
                            break;
                        case "rested":
                            spriteBatch.Draw(curButton.texture, curButton.rectangle, Color.White);
                            break;
                    }
                }
            }

                // With deferred sorting, the Draw calls above only queue sprites; End submits them
                // to the device.
                spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
