// Stand-in for UnityEngine.UI (Text, Image, Button, CanvasGroup, ScrollRect, Canvas) and
// UnityEngine.U2D (SpriteAtlas): they keep what the game sets, for the host to show.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    public class ScrollRect : Component { }
}

namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class Canvas : Component
    {
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public List<Sprite> sprites = new List<Sprite>();

        public Sprite GetSprite(string _name) => sprites.FirstOrDefault(s => s.name == _name);
    }
}
