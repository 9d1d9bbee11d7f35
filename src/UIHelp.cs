/*
 * Static UI helpers: a hit test that reports whether the mouse is over any visible touchable
 * sprite, and a registry of fade buttons. Buttons made through CreateUIFadeButton are tracked and
 * stepped by UIHelp.Update, which has to be called every frame for fades to progress; destroyed
 * buttons are dropped before each pass.
 */
using System.Collections.Generic;
using Easing;
using UnityEngine;

public static class UIHelp
{
    static UIToolkit[] toolkits = null;

    public static bool IsHoveringOverClickableUIObject()
    {
        if (toolkits == null)
        {
            // The toolkit list is cached on the first call, so toolkits created later are never
            // checked.
            toolkits = (UIToolkit[])GameObject.FindObjectsOfType(typeof(UIToolkit));
        }

        // The mouse y is flipped so it is measured from the top of the screen before being passed
        // to hitTest.
        Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        foreach (UIToolkit toolkit in toolkits)
        {
            if (toolkit.touchableSprites.Exists(t => !t.hidden && t.hitTest(mousePos)))
            {
                return true;
            }
        }

        return false;
    }

    private static List<UIFadeButton> fadeButtons = new List<UIFadeButton>();

    public static void Update()
    {
        // Destroyed buttons are removed before the loop so none of them gets updated after
        // destroy.
        fadeButtons.RemoveAll(f => f.Destroyed());

        foreach (UIFadeButton button in fadeButtons)
        {
            button.Update();
        }
    }

    public static UIFadeButton CreateUIFadeButton(UIToolkit manager, string filename, string highlightedFilename,
        int xPos, int yPos, int depth)
    {
        UIFadeButton button = UIFadeButton.create(manager, filename, highlightedFilename, xPos, yPos, depth);
        fadeButtons.Add(button);

        return button;
    }

    public class UIFadeButton : UIButton
    {
        /// <summary>
        /// t is 0 when fully faded out and 1 when fully faded in. readyFading turns true once t
        /// reaches either end and stops further updates until the next Fade call.
        /// </summary>
        private float t;
        private bool fadingIn;
        private bool isDestroyed;
        private bool readyFading;
        public Color fadedInColor = Color.white;
        public Color fadedOutColor = Color.clear;

        public float fadeSpeed = 4;

        public UIFadeButton(UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame, UIUVRect highlightedUVframe)
            : base(manager, frame, depth, uvFrame, highlightedUVframe) 
        {
            // Every new button starts fully visible and enabled.
            this.FadeInstantly(true);
        }

        public bool Destroyed()
        {
            return isDestroyed;
        }

        public void Fade(bool fadeIn)
        {
            this.readyFading = false;
            this.fadingIn = fadeIn;
            // The button is enabled as soon as a fade-in starts, and disabled for the whole
            // fade-out and afterwards.
            disabled = !fadeIn;
        }

        public void FadeInstantly(bool fadedIn)
        {
            this.readyFading = false;
            this.t = fadedIn ? 1 : 0;
            this.Fade(fadedIn);
            this.UpdateColor();
        }

        /// <summary>
        /// Hides UIButton.create so that calling it through this type returns a UIFadeButton. A
        /// button made this way is not registered for updates unless it comes from
        /// CreateUIFadeButton.
        /// </summary>
        public new static UIFadeButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth)
        {
            UITextureInfo textureInfo = manager.textureInfoForFilename(filename);
            Rect frame = new Rect((float)xPos, (float)yPos, textureInfo.frame.width, textureInfo.frame.height);

            UITextureInfo highlightTextureInfo = manager.textureInfoForFilename(highlightedFilename);

            return new UIFadeButton(manager, frame, depth, textureInfo.uvRect, highlightTextureInfo.uvRect);
        }

        public void Update()
        {
            if (!isDestroyed && !readyFading)
            {
                // With the default fadeSpeed of 4, a full fade from one end to the other takes
                // 0.25 seconds.
                this.t += (fadingIn ? 1 : -1) * Time.deltaTime * this.fadeSpeed;
                this.t = Mathf.Clamp01(this.t);
                this.UpdateColor();

                if (this.t == 0 || this.t == 1)
                {
                    readyFading = true;
                }
            }
        }

        public override void destroy()
        {
            base.destroy();
            this.isDestroyed = true;
        }

        private void UpdateColor()
        {
            float easedT = Linear.easeInOut(this.t);
            Color newColor = Color.Lerp(this.fadedOutColor, this.fadedInColor, easedT);
            // The label, when there is one, gets the same colour so that it fades together with
            // the button.
            this.color = newColor;

            if (this.text != null)
            {
                this.text.color = newColor;
            }
        }
    }
}
