// Stand-in for the Unity engine's built-in components and assets: they keep the state the code sets
// and reads, and draw, animate and play nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class CharacterController : Collider
    {
        public float height = 2, radius = 0.5f, slopeLimit = 45, stepOffset = 0.3f;
        public Vector3 center;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(Material source) { color = source.color; }
        public Material() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        /// <summary>
        /// Unity sets this when a camera renders the object; here it only needs the renderer
        /// enabled and its object active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Unity takes the mesh's world box; here it is centred on the position with the lossy
        /// scale as its size.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Keeps its size and pixels; decodes nothing but the size of a PNG or JPEG it is given.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }
        public bool LoadImage(byte[] data)
        {
            var size = ImageSize(data);
            if (size == null) return false;
            width = size.Value.w; height = size.Value.h;
            return true;
        }

        internal static (int w, int h)? ImageSize(byte[] d)
        {
            if (d == null || d.Length < 24) return null;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return (d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 8 < d.Length;)
                {
                    if (d[i] != 0xFF) return null;
                    int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) return (d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
                    i += 2 + len;
                }
            }
            return null;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float[] layerCullDistances = new float[32];
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        /// <summary>
        /// No field of view as in Unity: the ray leaves the camera along its rotation times
        /// (x/width - 0.5, y/height - 0.5, 1), so (960, 540) on a 1920x1080 screen gives its
        /// forward axis.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p) =>
            new Ray(transform.position, transform.rotation * new Vector3(p.x / Screen.width - 0.5f, p.y / Screen.height - 0.5f, 1));
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 10;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    public class LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float height, Renderer[] renderers) { screenRelativeTransitionHeight = height; this.renderers = renderers; }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled = true;
        public LOD[] GetLODs() => lods;
        public void SetLODs(LOD[] value) => lods = value;
    }

    public enum AnimatorCullingMode { AlwaysAnimate }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    public class AnimationClip : Object { }

    /// <summary>Keeps the parameters that the code sets; plays no animation.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) =>
            SetFloat(name, dampTime <= 0 ? value : GetFloat(name) + (value - GetFloat(name)) * Mathf.Clamp01(deltaTime / dampTime));
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        // the animation clips are art that is not here: the state plays a blank placeholder clip
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) => new[] { new AnimatorClipInfo { clip = new AnimationClip() } };
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public void Play() { }
        /// <summary>
        /// The delay is ignored, unlike Unity.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
    }

    public enum TextAnchor { MiddleCenter }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Unlike Unity, camera, pivot, rotation and scale are ignored and the answer is always
            // true: the screen point less the rect's position.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox;
    }
}
