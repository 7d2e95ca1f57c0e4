/*
 * A turret shot that flies in a straight line and damages the ships it touches. The constructor
 * copies the owning turret's rotation and location and builds a collision circle. Each
 * UpdateProjectile call moves location, physicalOrigin and the circle centre by the same velocity.
 * It then tests the circle against targets chosen by what owns the turret, and flags the
 * projectile destroyed on a hit or when it leaves the play area. Destruction only sets
 * isDestroyed; this class removes the projectile from no list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlackHole
{
    public class Projectile
    {
        const float PROJECTILE_SPEED = 4f;

        Game1 game;

        bool _isDestroyed;

        float _rotation;
        Vector2 _textureOrigin;
        Vector2 _physicalOrigin;
        Vector2 _location;
        Texture2D _texture;
        Rectangle _sourceRectangle;

        Circle _circle;

        Turret _ownerTurret;

        public bool isDestroyed
        {
            get { return _isDestroyed; }
            set { _isDestroyed = value; }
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

        public Vector2 physicalOrigin
        {
            get { return _physicalOrigin; }
            set { _physicalOrigin = value; }
        }

        public Vector2 location
        {
            get { return _location; }
            set { _location = value; }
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

        public Circle circle
        {
            get { return _circle; }
            set { _circle = value; }
        }

        public Turret ownerTurret
        {
            get { return _ownerTurret; }
            set { _ownerTurret = value; }
        }

        public Projectile(Game1 Game, Turret OwnerTurret)
        {
            game = Game;
            ownerTurret = OwnerTurret;

            texture = game.Content.Load<Texture2D>("TurretProjectileTexture");
            rotation = ownerTurret.rotation;
            location = ownerTurret.location;

            sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            textureOrigin = new Vector2(texture.Width / 2, texture.Height / 2);
            // The averaged expression reduces to location minus half the texture size. For
            // example, location (100, 60) with an 8x8 texture gives (96, 56).
            physicalOrigin = new Vector2((location.X - texture.Width / 2 + location.X - texture.Width / 2) / 2, (location.Y - texture.Height / 2 + location.Y - texture.Height / 2) / 2);

            // The radius is half the texture width, using integer division. The circle starts at
            // physicalOrigin, and the update keeps the two in step by adding the same velocity to
            // each.
            circle = new Circle(texture.Width / 2, physicalOrigin);
        }

        public void UpdateProjectile()
        {
            // Rotation is in radians and the speed is 4 per update: rotation 0 moves +4 in X, and
            // rotation π/2 moves +4 in Y.
            Vector2 projectileVelocity = new Vector2((float)Math.Cos(rotation) * PROJECTILE_SPEED, (float)Math.Sin(rotation) * PROJECTILE_SPEED);
            physicalOrigin = physicalOrigin + projectileVelocity;
            location = location + projectileVelocity;
            circle.center = circle.center + projectileVelocity;

            // A turret on a platform hits enemy ships only. Otherwise the owning ship's type picks
            // the targets: a Player ship hits enemy ships, a DroneFrigate hits the other enemy
            // ships and the player, and any other type hits nothing.
            if (ownerTurret.ownerPlatform != null)
            {
                foreach (Ship ship in game.data.enemyShips)
                {
                    if (circle.IsIntersecting(ship.circle))
                    {
                        // The loop carries on after a hit. So every overlapping ship in the same
                        // update loses 20 power, and each hit adds its own explosion effect.
                        ship.powerLevel -= 20;
                        game.data.effectsList.Add(new Effect(5, 5, circle.center, "SmallExplosion", game));
                        DestroyProjectile();
                    }
                }
            }
            else
            {
                if (ownerTurret.ownerShip.shipType == "Player")
                {                    
                    foreach (Ship ship in game.data.enemyShips)
                    {
                        if (circle.IsIntersecting(ship.circle))
                        {
                            ship.powerLevel -= 20;
                            game.data.effectsList.Add(new Effect(5, 5, circle.center, "SmallExplosion", game));
                            DestroyProjectile();
                        }
                    }
                }
                else
                    if (ownerTurret.ownerShip.shipType == "DroneFrigate")
                    {
                        foreach (Ship ship in game.data.enemyShips)
                        {
                            // The owner check keeps a frigate's shots from damaging the frigate
                            // that fired them while they are still leaving its turret.
                            if (circle.IsIntersecting(ship.circle) && ship != ownerTurret.ownerShip)
                            {
                                ship.powerLevel -= 20;
                                game.data.effectsList.Add(new Effect(5, 5, circle.center, "SmallExplosion", game));
                                DestroyProjectile();
                            }
                        }

                        if (circle.IsIntersecting(game.data.player.circle))
                        {
                            game.data.player.powerLevel -= 20;
                            game.data.effectsList.Add(new Effect(5, 5, circle.center, "SmallExplosion", game));
                            DestroyProjectile();
                        }
                    }
            }

            // A shot whose circle centre leaves the range -200 to 1000 on either axis is dropped
            // without the explosion sound.
            if (circle.center.X > 1000 || circle.center.X < -200 || circle.center.Y > 1000 || circle.center.Y < -200)
                DestroyProjectileSilent();
        }

        private void DestroyProjectileSilent()
        {
            isDestroyed = true;
        }

        public void DestroyProjectile()
        {
            isDestroyed = true;
            game.data.projectileExplosion.Play();
        }
    }
}
