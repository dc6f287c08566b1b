// Stand-in for the Unity engine, which cannot be had here: 2D bodies, colliders and ignored
// pairs. Nothing is simulated: the host reports contacts (Host.Touch, Host.Part).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;

        /// <summary>
        /// The body's position is its object's.
        /// </summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The body's rotation in degrees about the z axis, counter-clockwise.
        /// </summary>
        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class Collision2D
    {
        /// <summary>
        /// The other object of the contact.
        /// </summary>
        public GameObject gameObject { get; }

        internal Collision2D(GameObject other)
        {
            gameObject = other;
        }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add((collider1, collider2));
                ignoredPairs.Add((collider2, collider1));
            }
            else
            {
                ignoredPairs.Remove((collider1, collider2));
                ignoredPairs.Remove((collider2, collider1));
            }
        }
    }
}
