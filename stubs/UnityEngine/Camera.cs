// Stands in for the Unity engine: UnityEngine.Camera. It renders nothing; screen and world points are converted
// with a plain orthographic mapping (the camera's orthographicSize is half the view's height in world units).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? aspectValue;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.SceneObjects())
                {
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if ((object)c != null && c.enabled)
                            return c;
                    }
                }
                return null;
            }
        }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public RenderTexture targetTexture { get; set; }

        // The normalized viewport on the screen (0..1).
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                float w = (object)targetTexture != null ? targetTexture.width : Screen.width;
                float h = (object)targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public float aspect
        {
            get
            {
                if (aspectValue.HasValue)
                    return aspectValue.Value;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { aspectValue = value; }
        }

        /// <summary>
        /// The orthographic flag is ignored, so even a perspective camera maps points
        /// orthographically here. Unity projects them through the camera's field of view instead.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect p = pixelRect;
            float nx = p.width > 0f ? (position.x - p.x) / p.width * 2f - 1f : 0f;
            float ny = p.height > 0f ? (position.y - p.y) / p.height * 2f - 1f : 0f;
            Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Rect p = pixelRect;
            float halfW = orthographicSize * aspect;
            float halfH = orthographicSize;
            float nx = halfW != 0f ? local.x / halfW : 0f;
            float ny = halfH != 0f ? local.y / halfH : 0f;
            return new Vector3(p.x + (nx + 1f) / 2f * p.width, p.y + (ny + 1f) / 2f * p.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, transform.forward);
        }

        /// <summary>
        /// Draws nothing, unlike Unity's Render, which draws the camera's view into targetTexture
        /// or onto the screen.
        /// </summary>
        public void Render()
        {
        }
    }
}
