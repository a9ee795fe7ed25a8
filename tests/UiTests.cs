/*
 * Tests CustomShapeButton hit-testing against a generated alpha mask, then language lookups and
 * LocalizeText. Each button sits at the screen's bottom-left corner, so screen points map straight
 * into the button's rectangle. Simple buttons map points one to one onto the mask. Sliced buttons
 * keep 20-pixel borders and stretch only the middle.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests : Scene
{
    // 100x100 and opaque, but for transparent 10-pixel corners and a transparent band at x 30 to 39.
    static Texture2D Mask()
    {
        var mask = new Texture2D(100, 100);
        for (var y = 0; y < 100; y++)
            for (var x = 0; x < 100; x++)
                mask.SetPixel(x, y, new Color(1, 1, 1, (x < 10 || x >= 90) && (y < 10 || y >= 90) || x / 10 == 3 ? 0 : 1));
        return mask;
    }

    // A button 100 high whose bottom-left corner is the screen's, so a screen point is a point in it.
    static CustomShapeButton Button(Texture2D mask, Image.Type type, float width)
    {
        var button = new GameObject("Button").AddComponent<CustomShapeButton>();
        var rect = (RectTransform)button.transform;
        rect.sizeDelta = new Vector2(width, 100);
        rect.position = new Vector2(width / 2, 50);
        var image = button.GetComponent<Image>();
        image.type = type;
        // The last argument gives 20-pixel borders on every side, which the sliced test relies on.
        image.sprite = Sprite.Create(mask, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, new Vector4(20, 20, 20, 20));
        // Runs one frame so the layout and sprite are applied before any hit test.
        Engine.Frame();
        return button;
    }

    static bool Hit(CustomShapeButton button, float x, float y) => button.IsRaycastLocationValid(new Vector2(x, y), null);

    [Fact]
    public void SimpleButtonCatchesTouchesOverOpaquePixelsOnly()
    {
        var button = Button(Mask(), Image.Type.Simple, 100);
        Assert.True(Hit(button, 50, 50));
        // (5, 5) falls in the transparent bottom-left corner.
        Assert.False(Hit(button, 5, 5));
    }

    [Fact]
    public void SlicedButtonKeepsItsBordersAndScalesItsMiddle()
    {
        var button = Button(Mask(), Image.Type.Sliced, 200);
        // At width 200 the right border still spans 20 pixels. So x 185 maps to mask x 85, which
        // is opaque, while x 195 maps to 95, a transparent corner at y 95.
        Assert.True(Hit(button, 185, 5));
        Assert.False(Hit(button, 195, 95));
        // The middle stretches from 160 pixels on screen to 60 on the mask. So x 50 maps to 20 +
        // 30 × 60 / 160 = 31.25, inside the band, and x 100 maps to 50.
        Assert.False(Hit(button, 50, 50));
        Assert.True(Hit(button, 100, 50));
    }

    [Fact]
    public void UnreadableMaskAnswersFalseLogsAndRemovesTheFilter()
    {
        var mask = Mask();
        // The second argument marks the texture as no longer readable, so its pixels can't be
        // read.
        mask.Apply(false, true);
        var button = Button(mask, Image.Type.Simple, 100);
        var gameObject = button.gameObject;
        Assert.False(Hit(button, 50, 50));
        Assert.StartsWith("Mask texture not readable", console.ToString());
        // Failing to read the mask removes the component from its object.
        Assert.Null(gameObject.GetComponent<CustomShapeButton>());
    }

    [Fact]
    public void TextsComeInTheSystemLanguageAndUnknownCodesAsTheyAre()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
        Assert.Equal("Сохранено", LanguageController.GetString("saved"));
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        Assert.Equal("Saved", LanguageController.GetString("saved"));
        // A code with no text is returned unchanged.
        Assert.Equal("no_such_code", LanguageController.GetString("no_such_code"));
    }

    [Theory]
    [InlineData("ru-RU", "ИГРАТЬ\nСЕЙЧАС")]
    [InlineData("en-US", "PLAY NOW")]
    public void LabelShowsItsRussianTextOnlyOnARussianSystem(string culture, string shown)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        var label = new GameObject("Label");
        // The label starts inactive so that both components are set up before activation, when
        // LocalizeText applies. The NEWLINE marker becomes a line break.
        label.SetActive(false);
        label.AddComponent<Text>().text = "PLAY NOW";
        label.AddComponent<LocalizeText>().text_ru = "ИГРАТЬNEWLINEСЕЙЧАС";
        label.SetActive(true);
        Assert.Equal(shown, label.GetComponent<Text>().text);
    }
}
