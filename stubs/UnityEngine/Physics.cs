// Stands in for the Unity engine: colliders, collisions, rays and Physics. There is no physics simulation:
// colliders keep their settings, collision messages are never sent, and a raycast hits nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;
    }

    public class Collider2D : Behaviour
    {
    }

    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject
        {
            get { return (object)collider == null ? null : collider.gameObject; }
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }

        public GameObject gameObject
        {
            get { return (object)collider == null ? null : collider.gameObject; }
        }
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

        public Vector3 origin { get { return originValue; } set { originValue = value; } }

        public Vector3 direction { get { return directionValue; } set { directionValue = value.normalized; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public float distance { get; set; }

        public Collider collider { get; set; }

        public Transform transform
        {
            get { return (object)collider == null ? null : collider.transform; }
        }
    }

    public sealed class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, -1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
        }
    }
}
