// Replacement for a third-party Unity UI library: the base of every sprite, button and text (placement, parenting, colour, animations).
//
// Coordinates: `position` is in screen pixels with x to the right and y going DOWN as negative
// numbers (the top edge of the screen is y = 0, a point 100 pixels below it is y = -100); z is the
// depth, and a smaller depth is drawn in front (and wins taps). `position` is the object's origin
// point: its top-left corner unless the origin was moved (centerize, gameObjectOriginInCenter,
// anchorInfo, or a text's alignment). A child stores its position relative to its parent's
// position, so it moves with the parent. The positionFrom* calls place the object by percent of
// its parent's rectangle (or of the screen when it has no parent) and are re-applied by
// refreshPosition/refreshAnchorInformation. Hiding or recolouring a parent does not touch its
// children (the callers hide and fade children themselves).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UIxAnchor { Left, Right, Center }
public enum UIyAnchor { Top, Bottom, Center }

public struct UIAnchorInfo
{
    public UIxAnchor UIxAnchor;
    public UIyAnchor UIyAnchor;
}

public abstract class UIObject
{
    internal static List<UIObject> live = new List<UIObject>();
    static List<Anim> anims = new List<Anim>();
    static int created;

    public UIToolkit manager;
    public bool hidden;
    public Vector3 eulerAngles;
    public Vector3 scale = Vector3.one;
    internal bool destroyed;
    internal int order;
    protected Color tint = Color.white;
    // Where the origin sits inside the rectangle: 0 = left/top, 0.5 = centre, 1 = right/bottom.
    protected float originX, originY;
    Vector3 local;
    UIObject parent;
    Action placement;

    protected UIObject(UIToolkit manager)
    {
        this.manager = manager;
        order = created++;
        live.Add(this);
    }

    public abstract float width { get; }
    public abstract float height { get; }

    public virtual Color color
    {
        get { return tint; }
        set { tint = value; }
    }

    internal virtual float alpha { get { return tint.a; } }

    public Vector3 localPosition
    {
        get { return local; }
        set { placement = null; local = value; }
    }

    public Vector3 position
    {
        get { return parent == null ? local : parent.position + local; }
        set { placement = null; SetWorld(value); }
    }

    void SetWorld(Vector3 world)
    {
        local = parent == null ? world : world - parent.position;
    }

    public UIObject parentUIObject
    {
        get { return parent; }
        set
        {
            Vector3 world = position;
            parent = value;
            SetWorld(world);
        }
    }

    /// <summary>The drawn rectangle in screen pixels, top-left origin, y down.</summary>
    public Rect screenRect
    {
        get
        {
            Vector3 p = position;
            float w = width * Mathf.Abs(scale.x), h = height * Mathf.Abs(scale.y);
            return new Rect(p.x - originX * w, -p.y - originY * h, w, h);
        }
    }

    public UIAnchorInfo anchorInfo
    {
        get
        {
            UIAnchorInfo info;
            info.UIxAnchor = originX == 0 ? UIxAnchor.Left : originX == 1 ? UIxAnchor.Right : UIxAnchor.Center;
            info.UIyAnchor = originY == 0 ? UIyAnchor.Top : originY == 1 ? UIyAnchor.Bottom : UIyAnchor.Center;
            return info;
        }
        set
        {
            SetOrigin(value.UIxAnchor == UIxAnchor.Left ? 0 : value.UIxAnchor == UIxAnchor.Right ? 1 : 0.5f,
                value.UIyAnchor == UIyAnchor.Top ? 0 : value.UIyAnchor == UIyAnchor.Bottom ? 1 : 0.5f);
        }
    }

    public bool gameObjectOriginInCenter
    {
        get { return originX == 0.5f && originY == 0.5f; }
        set { if (value) SetOrigin(0.5f, 0.5f); else SetOrigin(0, 0); }
    }

    /// <summary>Moves the origin to the centre; the rectangle stays where it is.</summary>
    public void centerize()
    {
        SetOrigin(0.5f, 0.5f);
    }

    // Moves the origin inside the rectangle while the rectangle stays on screen where it was.
    protected void SetOrigin(float x, float y)
    {
        local += new Vector3((x - originX) * width, -(y - originY) * height, 0);
        originX = x;
        originY = y;
    }

    // Places the rectangle so that its point (ax, ay) (fractions of its size) sits on the same
    // point of the parent's rectangle, shifted by (dx, dy) fractions of the parent's size.
    void Place(float ax, float ay, float dx, float dy)
    {
        placement = () => {
            Rect p = parent != null ? parent.screenRect : new Rect(0, 0, Screen.width, Screen.height);
            float left = p.x + (ax + dx) * p.width - ax * width;
            float top = p.y + (ay + dy) * p.height - ay * height;
            SetWorld(new Vector3(left + originX * width, -(top + originY * height), position.z));
        };
        placement();
    }

    public void positionFromTopLeft(float percentFromTop, float percentFromLeft) { Place(0, 0, percentFromLeft, percentFromTop); }
    public void positionFromTopRight(float percentFromTop, float percentFromRight) { Place(1, 0, -percentFromRight, percentFromTop); }
    public void positionFromBottomLeft(float percentFromBottom, float percentFromLeft = 0) { Place(0, 1, percentFromLeft, -percentFromBottom); }
    public void positionFromBottomRight(float percentFromBottom, float percentFromRight) { Place(1, 1, -percentFromRight, -percentFromBottom); }
    public void positionFromTop(float percentFromTop, float percentFromLeft = 0) { Place(0.5f, 0, percentFromLeft, percentFromTop); }
    public void positionFromBottom(float percentFromBottom, float percentFromLeft = 0) { Place(0.5f, 1, percentFromLeft, -percentFromBottom); }
    public void positionFromLeft(float percentFromTop, float percentFromLeft = 0) { Place(0, 0.5f, percentFromLeft, percentFromTop); }
    public void positionFromRight(float percentFromTop, float percentFromRight = 0) { Place(1, 0.5f, -percentFromRight, percentFromTop); }
    public void positionFromCenter(float percentFromTop, float percentFromLeft = 0) { Place(0.5f, 0.5f, percentFromLeft, percentFromTop); }
    public void positionCenter() { Place(0.5f, 0.5f, 0, 0); }

    /// <summary>Re-applies the last positionFrom* placement (after a size, text or parent change).</summary>
    public void refreshPosition()
    {
        if (placement != null) placement();
    }

    public void refreshAnchorInformation()
    {
        refreshPosition();
    }

    public virtual void destroy()
    {
        destroyed = true;
        live.Remove(this);
        anims.RemoveAll(a => a.target == this);
    }

    public void alphaTo(float duration, float target, Func<float, float> ease)
    {
        Color c = color;
        c.a = target;
        colorTo(duration, c, ease);
    }

    public void colorTo(float duration, Color target, Func<float, float> ease)
    {
        Start(new Anim { target = this, duration = duration, ease = ease, isColor = true, fromColor = color, toColor = target });
    }

    public void positionTo(float duration, Vector3 target, Func<float, float> ease)
    {
        positionFromTo(duration, position, target, ease);
    }

    public void positionFromTo(float duration, Vector3 start, Vector3 target, Func<float, float> ease)
    {
        position = start;
        Start(new Anim { target = this, duration = duration, ease = ease, from = start, to = target });
    }

    // A new animation replaces a running one of the same kind on the same object.
    static void Start(Anim anim)
    {
        anims.RemoveAll(a => a.target == anim.target && a.isColor == anim.isColor);
        anims.Add(anim);
    }

    /// <summary>Advances every running animation by one frame; called once a frame by UIToolkit.</summary>
    internal static void StepAnimations(float deltaTime)
    {
        foreach (Anim a in anims.ToArray())
        {
            a.elapsed += deltaTime;
            float t = a.duration <= 0 ? 1 : Mathf.Clamp01(a.elapsed / a.duration);
            float e = a.ease != null ? a.ease(t) : t;
            if (a.isColor)
                a.target.color = Color.Lerp(a.fromColor, a.toColor, e);
            else
                a.target.position = Vector3.Lerp(a.from, a.to, e);
            if (t >= 1)
                anims.Remove(a);
        }
    }

    internal static void Reset()
    {
        live.Clear();
        anims.Clear();
    }

    class Anim
    {
        public UIObject target;
        public float duration, elapsed;
        public Func<float, float> ease;
        public bool isColor;
        public Color fromColor, toColor;
        public Vector3 from, to;
    }
}
