// Replacement for a third-party Unity UI library: the atlas/font component that makes sprites and dispatches taps, the screen scale, and a listing of what is on screen for the start and the tests.
//
// The atlases hold no art: every image is a blank placeholder of PlaceholderSize square pixels
// until a caller sets its size. Taps: each frame the first UIToolkit component to update reads the
// mouse (Input.mousePosition, bottom-left origin) and hands a press to the topmost (smallest
// depth) visible, enabled button under it, across all toolkits; that button's onTouchUpInside
// fires when the release also falls on it. The same update runs the animations.
using System.Collections.Generic;
using UnityEngine;

public static class UI
{
    /// <summary>1, 2 or 4: which atlas size (384, 768 or 1536 pixels wide) suits the screen width.</summary>
    public static int scaleFactor { get { return Screen.width > 1100 ? 4 : Screen.width > 550 ? 2 : 1; } }
}

public class UISpriteManager : MonoBehaviour
{
    /// <summary>This toolkit's buttons, alive ones only.</summary>
    public List<UIButton> touchableSprites = new List<UIButton>();

    public static float PlaceholderSize { get { return 24 * UI.scaleFactor; } }

    public UITextureInfo textureInfoForFilename(string filename)
    {
        UITextureInfo info;
        // Window backgrounds (panel1.png .. panel4.png) are 10.5 times larger: the tutorial's hint panel hangs from above a
        // portrait screen's top edge and only its lower part, with the hint (up to 2 lines at a short hint's height), shows;
        // the widest window (1.3 times) still fits 720 pixels. The tutorial's TutorialFrame.png is 3.5 times larger.
        float size = filename.Length > 5 && filename.StartsWith("panel") && char.IsDigit(filename[5]) ? PlaceholderSize * 10.5f : filename == "TutorialFrame.png" ? PlaceholderSize * 3.5f : PlaceholderSize;
        // The name banner is 2.5 times taller, so hung 4% above a portrait screen's top edge it still shows its title.
        info.frame = new Rect(0, 0, size, filename == "NameFlagMid.png" ? size * 2.5f : size);
        info.uvRect = new UIUVRect(filename);
        return info;
    }

    public UISprite addSprite(string filename, int xPos = 0, int yPos = 0, int depth = 1)
    {
        UITextureInfo info = textureInfoForFilename(filename);
        return new UISprite((UIToolkit)this, new Rect(xPos, yPos, info.frame.width, info.frame.height), depth, info.uvRect);
    }
}

public class UIToolkit : UISpriteManager
{
    static int handledFrame = -1;
    static UIButton pressed;

    void Update()
    {
        if (Time.frameCount == handledFrame)
            return;
        handledFrame = Time.frameCount;
        HandleInput();
        UIObject.StepAnimations(Time.deltaTime);
    }

    static void HandleInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pressed = ButtonAt(TouchPoint());
            if (pressed != null && pressed.touchDownSound != null)
            {
                AudioSource source = ClickSource();
                if (source != null)
                    source.PlayOneShot(pressed.touchDownSound);
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            UIButton button = pressed;
            pressed = null;
            if (button != null && ButtonAt(TouchPoint()) == button && button.onTouchUpInside != null)
                button.onTouchUpInside(button);
        }
    }

    // The mouse in screen pixels, top-left origin, y down.
    static Vector2 TouchPoint()
    {
        return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    }

    // Topmost visible, enabled button under the point; on equal depth the newer one is on top.
    static UIButton ButtonAt(Vector2 point)
    {
        UIButton best = null;
        foreach (UIObject o in UIObject.live)
        {
            UIButton b = o as UIButton;
            if (b == null || b.hidden || b.disabled || !b.hitTest(point))
                continue;
            if (best == null || b.position.z < best.position.z || (b.position.z == best.position.z && b.order > best.order))
                best = b;
        }
        return best;
    }

    // The AudioSource on the scene's "UI" object plays the buttons' touch-down sound.
    internal static AudioSource ClickSource()
    {
        GameObject ui = GameObject.Find("UI");
        return ui != null ? ui.GetComponent<AudioSource>() : null;
    }

    /// <summary>One visible thing on screen.</summary>
    public class ScreenItem
    {
        public string kind;      // "sprite", "button" or "text"
        public Rect rect;        // screen pixels, top-left origin, y down
        public string image;     // sprites and buttons
        public string text;      // texts, and a button's label
        public float depth;
        public bool disabled;    // buttons
        public UIObject source;

        public override string ToString()
        {
            return string.Format("{0} ({1:0},{2:0} {3:0}x{4:0}) depth {5}{6}{7}{8}", kind, rect.x, rect.y, rect.width, rect.height, depth,
                image != null ? " image " + image : "", text != null ? " text \"" + text.Replace("\n", "\\n") + "\"" : "",
                disabled ? " disabled" : "");
        }
    }

    /// <summary>Everything visible (alive, not hidden, alpha above 0, on the screen), top to bottom, left to right.</summary>
    public static List<ScreenItem> DescribeScreen()
    {
        List<ScreenItem> items = new List<ScreenItem>();
        foreach (UIObject o in UIObject.live)
        {
            Rect r = o.screenRect;
            if (o.hidden || o.alpha <= 0 || r.x + r.width <= 0 || r.y + r.height <= 0 || r.x >= Screen.width || r.y >= Screen.height)
                continue;
            ScreenItem item = new ScreenItem { rect = r, depth = o.position.z, source = o };
            UIButton button = o as UIButton;
            UISprite sprite = o as UISprite;
            if (sprite != null)
            {
                item.kind = button != null ? "button" : "sprite";
                item.image = sprite.imageName;
            }
            else
            {
                item.kind = "text";
                item.text = ((UITextInstance)o).text;
            }
            if (button != null)
            {
                item.disabled = button.disabled;
                if (button.text != null && !button.text.destroyed)
                    item.text = button.text.text;
            }
            items.Add(item);
        }
        items.Sort((a, b) => a.rect.y != b.rect.y ? a.rect.y.CompareTo(b.rect.y) : a.rect.x.CompareTo(b.rect.x));
        return items;
    }

    /// <summary>Forgets every sprite, button, text, animation and press, so another game can start in the same process.</summary>
    public static void ResetAll()
    {
        foreach (UIObject o in UIObject.live)
            if (o is UIButton && o.manager != null)
                o.manager.touchableSprites.Remove((UIButton)o);
        UIObject.Reset();
        pressed = null;
        handledFrame = -1;
    }
}
