// Stands in for the Unity engine: colliders, collisions, rays and Physics. There is no physics simulation:
// colliders keep their settings, collision messages are never sent, and a raycast hits nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
    }

    public class Collision
    {
    }

    public class Collision2D
    {
    }

    public struct Ray
    {
        Vector3 originValue;
        Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Collider collider { get; set; }
    }

    public sealed class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
