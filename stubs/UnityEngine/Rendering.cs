// Stand-in for the Unity engine: renderers, meshes, materials, shaders and text meshes. Nothing is
// drawn: what the scripts read back is kept, the rest is accepted and dropped.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleLeft = 3
    }

    public enum TextAlignment
    {
        Left = 0
    }

    public enum FontStyle
    {
        Bold = 1
    }

    public class Renderer : Component
    {
        [SerializeField] private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set => enabledFlag = value;
        }

        /// <summary>
        /// A unit box at the object's position, scaled by its world scale.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public void SetVertices(Vector3[] inVertices)
        {
        }

        public void SetUVs(int channel, Vector2[] uvs)
        {
        }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
        }

        public void RecalculateBounds()
        {
        }

        public void RecalculateNormals()
        {
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        /// <summary>
        /// No shaders are compiled here, so every lookup misses.
        /// </summary>
        public static Shader Find(string name) => null;

        public static int PropertyToID(string name)
        {
            if (!PropertyIds.TryGetValue(name, out int id))
            {
                id = PropertyIds[name] = PropertyIds.Count + 1;
            }

            return id;
        }
    }

    public sealed class Material : Object
    {
        /// <summary>
        /// The shader is dropped, so even a null from Shader.Find builds a material, and this
        /// Material has no shader property to read it back as Unity's has.
        /// </summary>
        public Material(Shader shader)
        {
        }
    }

    public sealed class MaterialPropertyBlock
    {
        public void Clear()
        {
        }

        public void SetColor(int nameId, Color value)
        {
        }

        public void SetFloat(int nameId, float value)
        {
        }
    }

    public sealed class Font : Object
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0
    }

    public enum LightProbeUsage
    {
        Off = 0
    }

    public enum ReflectionProbeUsage
    {
        Off = 0
    }
}
