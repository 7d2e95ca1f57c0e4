/*
 * A collision circle: a radius and a centre. Two circles intersect when the distance between their
 * centres is at most the sum of their radii, so circles that only touch still count.
 */
using Microsoft.Xna.Framework;

namespace BlackHole
{
    public class Circle
    {
        float _radius;
        Vector2 _center;

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public Vector2 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Circle(float Radius, Vector2 Center)
        {
            radius = Radius;
            center = Center;
        }

        public bool IsIntersecting(Circle TestingCircle)
        {
            float distanceBetweenPoints = Utility.DistanceBetweenPoints(center, TestingCircle.center);

            // Example: radii 3 and 4 with centres 7 apart gives 7 > 7, which is false, so the
            // circles intersect.
            if (distanceBetweenPoints > radius + TestingCircle.radius)
                return false;
            else
                return true;
        }
    }
}
