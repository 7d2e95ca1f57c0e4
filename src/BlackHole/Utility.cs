/*
 * Static geometry helpers: the distance between points, a gravity value scaled by distance, an
 * aiming angle, and the rotation of one point about another.
 */
using System;
using Microsoft.Xna.Framework;

namespace BlackHole
{
    static class Utility
    {
        public static float DistanceBetweenPoints(Vector2 pointOne, Vector2 pointTwo)
        {
            float distance;

            Vector2.Distance(ref pointOne, ref pointTwo, out distance);

            // Vector2.Distance is never negative, so Math.Abs leaves the value as it is.
            return Math.Abs(distance);
        }

        public static float FindActualGravitationalPull(Ship ship, BlackHole blackHole)
        {
            float actualGravitationalPull = blackHole.gravitationalPull;
            float distance = DistanceBetweenPoints(ship.physicalOrigin, blackHole.physicalOrigin);
            // The pull falls off inversely with distance: pull 10 at distance 40 gives 10 / 10 =
            // 1. At distance 0 the float division gives infinity, or NaN when the pull is also 0.
            actualGravitationalPull = actualGravitationalPull / (distance / 4);

            return actualGravitationalPull;
        }

        public static float FindTargetRotation(Vector2 CurrentPosition, Vector2 TargetPosition)
        {
            // The result stays 0 only when no test matches, which needs a NaN component. The
            // quadrant tests overlap on the axes as in Turret, so the last test that matches wins.
            float rotation = 0.0f;

            Vector2 difference = Vector2.Subtract(CurrentPosition, TargetPosition);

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

            return rotation;
        }

        public static Vector2 RotatePointAroundOrigin(Vector2 RotatePoint, Vector2 Origin, float Rotation)
        {
            Vector2 rotatedLocation = RotatePoint - Origin;
            // Shifts Origin to zero, applies the standard 2D rotation by Rotation radians, then
            // shifts back. For example, the point (2, 0) rotated about (0, 0) by π/2 gives about
            // (0, 2).
            rotatedLocation = new Vector2(rotatedLocation.X * (float)Math.Cos(Rotation) - rotatedLocation.Y * (float)Math.Sin(Rotation), rotatedLocation.X * (float)Math.Sin(Rotation) + rotatedLocation.Y * (float)Math.Cos(Rotation));
            rotatedLocation = rotatedLocation + Origin;

            return rotatedLocation;
        }
    }
}
