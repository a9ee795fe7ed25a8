// Stand-in for Unity's textures, sprites, UI components and event system (not Unity's code). The
// renderer is not rebuilt: the screen reads blank. The host sends pointer events through Pointer.
using System;
using System.IO;
using StbImageWriteSharp;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        readonly Color[] pixels;
        bool readable = true;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }

        public Color GetPixel(int x, int y)
        {
            if (!readable) throw new UnityException($"Texture '{name}' is not readable.");
            // Out-of-range coordinates are always clamped here; Unity clamps or repeats them
            // depending on the texture's wrap mode.
            return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { readable &= !makeNoLongerReadable; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0, 0, 0, 1));
        }

        // Rows run bottom-up in the texture and top-down in the PNG.
        public byte[] EncodeToPNG()
        {
            var rgba = new byte[pixels.Length * 4];
            for (var i = 0; i < pixels.Length; i++)
            {
                var c = pixels[(height - 1 - i / width) * width + i % width];
                rgba[i * 4] = (byte)(c.r * 255);
                rgba[i * 4 + 1] = (byte)(c.g * 255);
                rgba[i * 4 + 2] = (byte)(c.b * 255);
                rgba[i * 4 + 3] = (byte)(c.a * 255);
            }
            using (var png = new MemoryStream())
            {
                new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, png);
                return png.ToArray();
            }
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// Pivot, pixelsPerUnit, extrude and meshType are ignored here; only the texture, rect and
        /// border are kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, textureRect = rect, border = border };
    }

    public class Camera : Behaviour { }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 position;

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // An overlay canvas: the screen point is taken relative to the pivot's position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - rect.position.x, screenPoint.y - rect.position.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public Image image => GetComponent<Image>();

        /// <summary>
        /// Invokes onClick even when the button or its object is disabled; Unity's Button invokes
        /// it only when the button is active and interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }

    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>
    /// The host's touches, sent as Unity's event system sends them to the handlers on the object.
    /// </summary>
    public static class Pointer
    {
        public static void Down(GameObject target) => Send<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
        public static void Up(GameObject target) => Send<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));
        public static void Click(GameObject target) => Send<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));

        static void Send<T>(GameObject target, Action<T, PointerEventData> handle)
        {
            foreach (var handler in target.GetComponents<T>())
            {
                handle(handler, new PointerEventData());
            }
        }
    }
}
