// Stand-in for the engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage and Text keep what they show, drawing nothing.
namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        private Color graphicColor = new Color(1f, 1f, 1f, 1f);

        public virtual Color color
        {
            get { return graphicColor; }
            set { graphicColor = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string shown = "";

        public virtual string text
        {
            get { return shown; }
            set { shown = value ?? ""; }
        }
    }
}
