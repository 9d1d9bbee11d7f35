// Replacement for a third-party Unity UI library: bitmap-font text (a font made on a toolkit, and the text instances it lays out).
//
// The font art is missing, so every character has one fixed advance and line height (both grow
// with UI.scaleFactor and the instance's textScale). A text's origin point follows its alignment:
// Left/Center/Right and Top/Middle/Bottom give the left/centre/right and top/middle/bottom of its
// rectangle.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UITextAlignMode { Left, Center, Right, CENTER = Center }

public enum UITextVerticalAlignMode { Top, Middle, Bottom, TOP = Top, Center = Middle, BOTTOM = Bottom, Down = Bottom, Baseline = Bottom }

public enum UITextLineWrapMode { None, Character, Clamp, MinimumLength }

public class UIText
{
    public UIToolkit manager;
    /// <summary>Read whenever an instance is laid out (made, text or scale changed, updateText).</summary>
    public UITextLineWrapMode wrapMode = UITextLineWrapMode.None;
    /// <summary>In screen pixels; 0 means no wrapping.</summary>
    public float lineWrapWidth;

    public UIText(UIToolkit manager, string fontName, string textureName)
    {
        this.manager = manager;
    }

    public static float CharWidth { get { return 5 * UI.scaleFactor; } }
    public static float LineHeight { get { return 10 * UI.scaleFactor; } }

    public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color)
    {
        return addTextInstance(text, xPos, yPos, scale, depth, color, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
    }

    public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color,
        UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode)
    {
        return new UITextInstance(this, text, xPos, yPos, scale, depth, color, alignMode, verticalAlignMode);
    }

    /// <summary>Lays the instance out again with this font's current wrap settings.</summary>
    public void updateText(UITextInstance instance)
    {
        instance.Layout();
    }

    // Splits the text into the lines it is drawn as.
    internal List<string> Wrap(string text, float scale)
    {
        List<string> lines = new List<string>();
        int max = wrapMode == UITextLineWrapMode.None || lineWrapWidth <= 0
            ? int.MaxValue : Math.Max(1, (int)(lineWrapWidth / (CharWidth * scale)));
        foreach (string line in (text ?? "").Split('\n'))
        {
            string rest = line;
            while (rest.Length > max)
            {
                int cut = max;
                if (wrapMode != UITextLineWrapMode.Character)
                {
                    int space = rest.LastIndexOf(' ', max);
                    if (space > 0) cut = space;
                }
                lines.Add(rest.Substring(0, cut));
                rest = rest.Substring(cut).TrimStart(' ');
            }
            lines.Add(rest);
        }
        return lines;
    }
}

public class UITextInstance : UIObject
{
    UIText font;
    string content;
    float size;
    List<string> lines;
    /// <summary>One colour per character.</summary>
    public Color[] colors;

    internal UITextInstance(UIText font, string text, float xPos, float yPos, float scale, int depth, Color color,
        UITextAlignMode alignMode, UITextVerticalAlignMode verticalAlignMode) : base(font.manager)
    {
        this.font = font;
        content = text ?? "";
        size = scale;
        tint = color;
        colors = new Color[0];
        Layout();
        originX = alignMode == UITextAlignMode.Left ? 0 : alignMode == UITextAlignMode.Right ? 1 : 0.5f;
        originY = verticalAlignMode == UITextVerticalAlignMode.Top ? 0 : verticalAlignMode == UITextVerticalAlignMode.Bottom ? 1 : 0.5f;
        localPosition = new Vector3(xPos, -yPos, depth);
    }

    public void setColorPerLetter(Color[] letterColors)
    {
        colors = letterColors;
    }

    public string text
    {
        get { return content; }
        set { content = value ?? ""; Layout(); }
    }

    public float textScale
    {
        get { return size; }
        set { size = value; Layout(); }
    }

    public override Color color
    {
        get { return tint; }
        set
        {
            tint = value;
            for (int i = 0; i < colors.Length; i++)
                colors[i] = value;
        }
    }

    internal override float alpha
    {
        get
        {
            float a = colors.Length == 0 ? tint.a : 0;
            foreach (Color c in colors)
                a = Math.Max(a, c.a);
            return a;
        }
    }

    public override float width
    {
        get
        {
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return longest * UIText.CharWidth * size;
        }
    }

    public override float height { get { return lines.Count * UIText.LineHeight * size; } }

    internal void Layout()
    {
        lines = font.Wrap(content, size);
        if (colors.Length != content.Length)
        {
            colors = new Color[content.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = tint;
        }
    }
}
