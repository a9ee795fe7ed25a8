/*
 * Makes the attached Image accept a pointer only where the sprite texel under it is not fully
 * transparent. IsRaycastLocationValid converts the screen point into the RectTransform's space and
 * maps it onto a texel of the sprite's texture rect. Sliced images use a nine-slice mapping and
 * other types a plain proportional scale, and then the texel's alpha is tested. The texture must
 * be readable; if reading fails, the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class CustomShapeButton : MonoBehaviour, ICanvasRaycastFilter
{
    private Image _image;
    private Sprite _sprite;
 
    private void Start()
    {
        _image = GetComponent<Image>();
    }
 
    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // Read again on every call, so a sprite swapped on the Image is picked up.
        _sprite = _image.sprite;
        var rt = (RectTransform)transform;
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, sp, eventCamera, out localPos);
        // Moves the origin from the pivot to the bottom-left corner; for example, pivot x 0.5,
        // width 200 and local x -100 give 0.
        var posInRect = new Vector2( localPos.x + rt.pivot.x * rt.rect.width, localPos.y + rt.pivot.y * rt.rect.height);
        var tr = _sprite.textureRect;
        var rect = rt.rect;
        int realX, realY;
        switch (_image.type)
        {
            case Image.Type.Sliced:
                var b = _sprite.border;
                // Inside a border one rect unit maps to one texel, counted from the sprite's left
                // or right edge, while the middle stretches; e.g. width 300, texture width 100,
                // borders 20: x 150 maps to tr.x + 20 + 130/260*60 = tr.x + 50.
                if (posInRect.x < b.x) realX = Mathf.FloorToInt(tr.x + posInRect.x);
                else if (posInRect.x > rect.width - b.z) realX = Mathf.FloorToInt(tr.x + tr.width - (rect.width - posInRect.x));
                else realX = Mathf.FloorToInt(tr.x + b.x + (posInRect.x - b.x)/ (rect.width - b.x - b.z) * (tr.width - b.x - b.z));
                if (posInRect.y < b.y) realY = Mathf.FloorToInt(tr.y + posInRect.y);
                else if (posInRect.y > rect.height - b.w) realY = Mathf.FloorToInt(tr.y + tr.height - (rect.height - posInRect.y));
                else realY = Mathf.FloorToInt(tr.y + b.y + (posInRect.y - b.y) / (rect.height - b.y - b.w) * (tr.height - b.y - b.w));
                break;
            default:
                realX = Mathf.FloorToInt(tr.x + tr.width * posInRect.x / rect.width);
                realY = Mathf.FloorToInt(tr.y + tr.height * posInRect.y / rect.height);
                break;
        }
 
        try
        {
            var color = _sprite.texture.GetPixel(realX, realY);
            return color.a > 0;
        }
        catch (UnityException)
        {
            Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
            // Once the filter is gone, later raycasts no longer reach this method, so the error is
            // not logged again.
            Destroy(this);
            return false;
        }
    }
}
