// Part of the engine stand-in (stubs/Unity): Canvas, CanvasGroup, Animation, Material, renderers and placeholder art.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }

        public float speed { get; set; } = 1f;

        public float normalizedTime { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state = states.Find(s => s.name == name);
                if (state == null) states.Add(state = new AnimationState { name = name });
                return state;
            }
        }

        /// <summary>
        /// An unknown name adds a new state here, so Play always returns true; Unity's indexer
        /// gives null and Play returns false.
        /// </summary>
        public bool Play(string animation) => this[animation] != null;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }

    // Placeholder art: every pixel is white.
    public sealed class Texture2D : Texture
    {
        public Texture2D()
        {
            width = 256;
            height = 256;
        }

        public Color GetPixel(int x, int y) => Color.white;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; } = new Texture2D();
    }
}
