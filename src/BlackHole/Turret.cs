/*
 * A gun mounted on either a ship or a black-hole platform, set by whichever constructor is used.
 * The other owner stays null, and this class and Projectile use that null to tell the two kinds
 * apart. UpdateTurret counts down the firing cooldown and aims the turret: at the mouse for a
 * Player ship, or at a jittered point near the platform's target ship. It then advances every
 * projectile the turret has fired. Fire adds a Projectile that copies the turret's current
 * rotation and location, so a shot follows whatever aim was last set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlackHole
{
    public class Turret
    {
        /// <summary>
        /// The cooldown is counted in update ticks. Fire resets it to this value and UpdateTurret
        /// lowers it by one per call, so a turret fires at most once every 116 updates.
        /// </summary>
        const int FIRING_INTERVAL = 116;

        Game1 game;

        int _ticksUntilCanFire;
        float _rotation;
        Vector2 _textureOrigin;
        Vector2 _location;
        Vector2 _rotatedLocation;
        Texture2D _texture;
        Rectangle _sourceRectangle;

        Ship _ownerShip;
        BlackHolePlatform _ownerPlatform;

        List<Projectile> _projectiles;

        public int ticksUntilCanFire
        {
            get { return _ticksUntilCanFire; }
            set { _ticksUntilCanFire = value; }
        }

        public float rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public Vector2 textureOrigin
        {
            get { return _textureOrigin; }
            set { _textureOrigin = value; }
        } 

        public Vector2 location
        {
            get { return _location; }
            set { _location = value; }
        }

        public Vector2 rotatedLocation
        {
            get { return _rotatedLocation; }
            set { _rotatedLocation = value; }
        }

        public Texture2D texture
        {
            get { return _texture; }
            set { _texture = value; }
        }

        public Rectangle sourceRectangle
        {
            get { return _sourceRectangle; }
            set { _sourceRectangle = value; }
        }

        public Ship ownerShip
        {
            get { return _ownerShip; }
            set { _ownerShip = value; }
        }

        public BlackHolePlatform ownerPlatform
        {
            get { return _ownerPlatform; }
            set { _ownerPlatform = value; }
        }

        public List<Projectile> projectiles
        {
            get { return _projectiles; }
            set { _projectiles = value; }
        }


        public Turret(Vector2 Location, Game1 Game, Ship OwnerShip)
        {
            game = Game;

            ownerShip = OwnerShip;
            texture = game.Content.Load<Texture2D>("TurretTexture");
            location = Location;

            // Only the ship constructor computes rotatedLocation, by rotating location about the
            // ship's physicalOrigin by the ship's rotation. A platform turret leaves it at the
            // zero vector.
            rotatedLocation = Utility.RotatePointAroundOrigin(location, ownerShip.physicalOrigin, ownerShip.rotation);

            sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            textureOrigin = new Vector2(texture.Width / 2, texture.Height / 2);

            ticksUntilCanFire = FIRING_INTERVAL;

            projectiles = new List<Projectile>();
        }

        public Turret(Vector2 Location, Game1 Game, BlackHolePlatform OwnerPlatform)
        {
            game = Game;

            ownerPlatform = OwnerPlatform;
            texture = game.Content.Load<Texture2D>("TurretTexture");
            location = Location;

            sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            textureOrigin = new Vector2(texture.Width / 2, texture.Height / 2);

            ticksUntilCanFire = FIRING_INTERVAL;

            projectiles = new List<Projectile>();
        }

        private void RotateToMouse()
        {
            // difference points from the mouse to the turret. The quadrant tests below are not
            // else-if and overlap on the axes, so the last test that matches wins. A mouse
            // straight to the left gives (d, 0), which matches both middle tests and ends at π.
            Vector2 difference = Vector2.Subtract(location, new Vector2(game.data.curMouseRectangle.X, game.data.curMouseRectangle.Y));

            if (difference.X < 0 && difference.Y > 0)
            {
                // Example: difference (-10, 10), the mouse up and to the right, gives atan(-1) =
                // -π/4, so shots move right and up the screen. A mouse exactly on the turret gives
                // 0/0, and rotation becomes NaN.
                rotation = (float)Math.Atan(difference.Y / difference.X);
            }
            if (difference.X >= 0 && difference.Y >= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X) - MathHelper.ToRadians(180f);
            }
            if (difference.X >= 0 && difference.Y <= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X) + MathHelper.ToRadians(180f);
            }
            if (difference.X <= 0 && difference.Y <= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X);
            }
        }

        public void UpdateTurret()
        {
            if (ticksUntilCanFire > 0)
                ticksUntilCanFire -= 1;

            if (ownerPlatform == null)
            {
                if (ownerShip.shipType == "Player")
                    RotateToMouse();
            }
            else
            {
                // Each axis gets an offset from 0 to 49 that is negated 51 times in 101. Platform
                // shots therefore scatter up to 49 pixels on each axis around the target ship's
                // location.
                float xOffset = game.data.numGen.Next(0, 50);
                if (game.data.numGen.Next(0, 101) >= 50)
                    xOffset = -xOffset;

                float yOffset = game.data.numGen.Next(0, 50);
                if (game.data.numGen.Next(0, 101) >= 50)
                    yOffset = -yOffset;

                if (ownerPlatform.targetShip != null)
                {
                    Vector2 targetPosition = ownerPlatform.targetShip.location + new Vector2(xOffset, yOffset);
                    RotateToTarget(targetPosition);
                }
            }

            // Every projectile in the list is updated here, including ones already flagged
            // destroyed.
            foreach (Projectile projectile in projectiles)
            {
                projectile.UpdateProjectile();
            }
        }

        /// <summary>
        /// Uses the same overlapping quadrant tests as RotateToMouse, aimed at any given point.
        /// </summary>
        public void RotateToTarget(Vector2 Target)
        {
            Vector2 difference = Vector2.Subtract(location, Target);

            if (difference.X < 0 && difference.Y > 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X);
            }
            if (difference.X >= 0 && difference.Y >= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X) - MathHelper.ToRadians(180f);
            }
            if (difference.X >= 0 && difference.Y <= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X) + MathHelper.ToRadians(180f);
            }
            if (difference.X <= 0 && difference.Y <= 0)
            {
                rotation = (float)Math.Atan(difference.Y / difference.X);
            }
        }

        public void Fire()
        {
            if (ownerPlatform == null)
            {
                // A ship turret fires only while power exceeds 1, and each shot costs 1. For
                // example, power 2 fires and leaves 1, after which the turret will not fire.
                if (ticksUntilCanFire == 0 && ownerShip.powerLevel - 1 > 0)
                {
                    projectiles.Add(new Projectile(game, this));
                    ticksUntilCanFire = FIRING_INTERVAL;
                    ownerShip.powerLevel -= 1;

                    game.data.projectileFire.Play();
                }
            }
            else
            {
                // Platform turrets pay no power and are limited only by the cooldown.
                if (ticksUntilCanFire == 0)
                {
                    projectiles.Add(new Projectile(game, this));
                    ticksUntilCanFire = FIRING_INTERVAL;

                    game.data.projectileFire.Play();
                }
            }
        }
    }
}
