// Stand-in for Unity's rendering classes: plain holders of what the scripts set (nothing is drawn),
// and a camera with a simple perspective or orthographic projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Every name gives a new shader, even a name no shader has, unlike Unity, which
            // returns null for a shader it cannot find; two calls with one name also give two
            // distinct objects.
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored and no pixels are kept, unlike Unity, whose texture has
        /// that size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            mainTexture = source.mainTexture;
            foreach (KeyValuePair<string, Color> kv in source.colors)
                colors[kv.Key] = kv.Value;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture { get; set; }

        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];

        public int vertexCount
        {
            get { return vertices.Length; }
        }

        /// <summary>Nothing reads the bounds here.</summary>
        public void RecalculateBounds()
        {
        }
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                shared = new[] { value };
                instanced = false;
            }
        }

        /// <summary>As in Unity, the first read makes the renderer's own copies.</summary>
        public Material material
        {
            get
            {
                Instance();
                if (shared.Length == 0)
                    shared = new[] { new Material((Shader)null) };
                return shared[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return shared;
            }
        }

        private void Instance()
        {
            if (instanced)
                return;
            instanced = true;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null)
                    shared[i] = new Material(shared[i]);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                    sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public class Light : Behaviour
    {
        public LightShadows shadows;
        public float shadowStrength = 1f;
        public float shadowBias = 0.05f;
        public float shadowSoftness = 4f;
        public float shadowSoftnessFade = 1f;
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class GUIText : Behaviour
    {
        public string text = "";
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public bool orthographic;
        public Color backgroundColor = Color.black;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (!c.enabled)
                        continue;
                    if (c.gameObject.tag == "MainCamera")
                        return c;
                    // With no enabled camera tagged MainCamera this falls back to the first
                    // enabled camera found, unlike Unity, which then returns null.
                    first = first ?? c;
                }
                return first;
            }
        }

        public static Camera mainCamera
        {
            get { return main; }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        private float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeightAt(Mathf.Abs(local.z) < 1e-4f ? 1e-4f : local.z);
            return new Vector3(0.5f + local.x / (2f * h * aspect), 0.5f + local.y / (2f * h), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(orthographic ? far - transform.forward : transform.position, orthographic ? transform.forward : far - transform.position);
        }

    }
}
