// Replacement for a third-party Unity UI library: sprites and buttons made from an atlas image name.
using System;
using UnityEngine;

/// <summary>Names an image of an atlas (the atlases hold no art here, so the name is all there is).</summary>
public struct UIUVRect
{
    public string imageName;

    public UIUVRect(string imageName)
    {
        this.imageName = imageName;
    }
}

public struct UITextureInfo
{
    public Rect frame;
    public UIUVRect uvRect;
}

public class UISprite : UIObject
{
    public string imageName;
    float w, h;

    public UISprite(UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame) : base(manager)
    {
        imageName = uvFrame.imageName;
        w = frame.width;
        h = frame.height;
        localPosition = new Vector3(frame.x, -frame.y, depth);
    }

    public override float width { get { return w; } }
    public override float height { get { return h; } }

    /// <summary>Changes the size; the origin point stays put.</summary>
    public virtual void setSize(float width, float height)
    {
        w = width;
        h = height;
    }

    /// <summary>Shows another image of the atlas; the size stays as it was.</summary>
    public void setSpriteImage(string filename)
    {
        imageName = filename;
    }
}

public class UIButton : UISprite
{
    /// <summary>Fires with the button when a press and its release both fall on it.</summary>
    public Action<UIButton> onTouchUpInside;
    public bool disabled;
    public string tag;
    public UITextInstance text;
    public AudioClip touchDownSound;
    public UIUVRect highlightedUVframe;

    public UIButton(UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame, UIUVRect highlightedUVframe)
        : base(manager, frame, depth, uvFrame)
    {
        this.highlightedUVframe = highlightedUVframe;
        AudioSource source = UIToolkit.ClickSource();
        if (source != null)
            touchDownSound = source.clip;
        manager.touchableSprites.Add(this);
    }

    public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos = 0, int yPos = 0, int depth = 1)
    {
        UITextureInfo info = manager.textureInfoForFilename(filename);
        Rect frame = new Rect(xPos, yPos, info.frame.width, info.frame.height);
        return new UIButton(manager, frame, depth, info.uvRect, manager.textureInfoForFilename(highlightedFilename).uvRect);
    }

    /// <summary>A centred label drawn just in front of the button; it follows the button's moves and size.</summary>
    public void addText(UIText font, string label, float scale, Color color)
    {
        if (text != null)
            text.destroy();
        text = font.addTextInstance(label, 0, 0, scale, (int)position.z - 1, color, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        text.parentUIObject = this;
        text.positionCenter();
    }

    public override void setSize(float width, float height)
    {
        base.setSize(width, height);
        if (text != null)
            text.refreshPosition();
    }

    /// <summary>point: screen pixels, top-left origin, y down.</summary>
    public bool hitTest(Vector2 point)
    {
        return screenRect.Contains(point);
    }

    public override void destroy()
    {
        base.destroy();
        if (manager != null)
            manager.touchableSprites.Remove(this);
        if (text != null)
            text.destroy();
    }
}
