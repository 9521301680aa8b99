// Stand-in for the engine's UI package (UnityEngine.UI, uGUI): graphics keep their colour, sprite, texture and text;
// nothing is drawn.
namespace UnityEngine
{
    public class Font : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        /// <summary>
        /// Null here. Unity returns a white texture when a graphic has no texture of its own.
        /// </summary>
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Vertical }
        public enum OriginVertical { Bottom, Top }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => _override ?? sprite; set => _override = value; }
        Sprite _override;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        /// <summary>
        /// Estimated as half the font size per character, so "abcd" at size 14 gives 28. Unity
        /// measures the glyphs instead.
        /// </summary>
        public float preferredWidth => (text ?? "").Length * fontSize * 0.5f;
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => default;
    }
}
