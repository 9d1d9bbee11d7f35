/*
 * A static tutorial overlay built from UIToolkit sprites: a message panel with text and a button,
 * a hint panel that slides in from above the screen, and a pointing arrow. Initialize must run
 * first, because the other methods dereference the sprites it creates; Update does nothing until
 * the arrow exists. Showing or closing a message sets a start and target alpha that Update blends
 * over later frames. Closing also raises a flag that CheckForMessageCLosedAndReset hands out only
 * once. In this code the step state only affects the button label at STEP_29.
 */
using UnityEngine;

public class Tutorial
{
    public enum State
    {
        STEP_0,
        STEP_1,
        STEP_1b,
        STEP_1c,
        STEP_1d,
        STEP_2,
        STEP_2a,
        STEP_2b,
        STEP_2c,
        STEP_2d,
        STEP_2e,
        STEP_3,
        STEP_4,
        STEP_4b,
        STEP_5,
        STEP_5b,
        STEP_6,
        STEP_7,
        STEP_7b,
        STEP_8,
        STEP_9,
        STEP_10,
        STEP_10b,
        STEP_11,
        STEP_11b,
        STEP_12,
        STEP_12b,
        STEP_13,
        STEP_13b,
        STEP_14,
        STEP_15,
        STEP_16,
        STEP_17,
        STEP_17a,
        STEP_17b,
        STEP_18,
        STEP_19,
        STEP_19b,
        STEP_19c,
        STEP_19d,
        STEP_20,
        STEP_20b,
        STEP_20c,
        STEP_21,
        STEP_21b,
        STEP_22,
        STEP_23,
        STEP_24,
        STEP_25,
        STEP_25b,
        STEP_25c,
        STEP_25d,
        STEP_26,
        STEP_27,
        STEP_27b,
        STEP_27c,
        STEP_28,
        STEP_29,
        COUNT,
        NONE
    }

    public static bool initialized = false;

    /// <summary>
    /// Holds Time.time of the last Continue button press.
    /// </summary>
    public static float continueBtnClickTime = 0;

    public static State state = State.NONE;

    /// <summary>
    /// The message fade is alpha = Lerp(startAlpha, targetAlpha, fadeCounter), with fadeCounter
    /// going from 0 to 1 at FADE_SPEED per second, so each fade lasts about 0.2 seconds.
    /// </summary>
    private static float startAlpha = 0;
    private static float targetAlpha = 0;
    private static float fadeCounter = 0;
    private static float FADE_SPEED = 5f;

    /// <summary>
    /// arrowTimer drives the arrow's back-and-forth motion. arrowAlphaTimer counts down from 1 for
    /// a fade, and arrowAlphaDirection is +1 for fading in or -1 for fading out and then hiding.
    /// </summary>
    private static float arrowTimer = 0;
    private static float arrowAlphaTimer = 0;
    private static float arrowAlphaDirection = 0;
    public static  bool arrowStarted = false;
    public static bool messageOpened = false;

    /// <summary>
    /// Set whenever a message closes, and cleared only by CheckForMessageCLosedAndReset.
    /// </summary>
    private static bool messageCLosed = false;

    private static UISprite textPanel;
    private static UISprite hintPanel;
    private static UISprite arrow;
    private static UITextInstance message;
    private static UITextInstance hint;
    private static UIButton btn;
    private static Vector2 btnSize = Vector2.zero;

    private static Vector3 arrowStartPos;
    private static Vector3 arrowEndPos;

    /// <summary>
    /// These static initializers create the voice GameObject and its AudioSource the first time the
    /// class is used.
    /// </summary>
    private static GameObject tutorialVoice = new GameObject("Tutorial Voice");
    private static AudioSource voiceSource = tutorialVoice.AddComponent<AudioSource>();

    public static void Initialize()
    {
        initialized = true;
        textPanel = Master.UI_ATLAS3.addSprite("TutorialFrame.png", 0, 0, 5);
        textPanel.setSize(textPanel.width * Master.uiScale, textPanel.height * Master.uiScale);

        message = Master.FONT1.addTextInstance("0", 0, 0, 0.8f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
        message.parentUIObject = textPanel;
        message.positionFromTopLeft(0.264f, 0.013f);

        btn = UIButton.create(Master.UI_ATLAS3, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        btn.addText(Master.FONT2, "Continue", 0.8f * Master.uiScale, Color.white);
        btn.setSize(btn.width * Master.uiScale, btn.height * Master.uiScale);
        btnSize = new Vector2(btn.width, btn.height);
        btn.parentUIObject = textPanel;
        float offset = 0.3f;

        // The button offset changes only when the aspect is exactly 1, because this is an exact
        // float comparison.
        if (Camera.main.aspect == 1)
            offset = 0.28f;

        btn.positionFromTop(0.953f, offset);

        // The button disables itself to block repeated presses until ShowMessage enables it again.
        btn.onTouchUpInside += (UIButton a) =>
        {
            CloseMessage();
            btn.disabled = true;
            continueBtnClickTime = Time.time;
        };

        hintPanel = Master.UI_ATLAS2.addSprite("panel2.png",0,0,10);
        hintPanel.setSize(hintPanel.width * Master.uiScale * 1.2f, hintPanel.height * Master.uiScale * 0.6f);
        // The offset of -0.4 parks the hint panel above the top of the screen, which is where
        // ShowHint starts its slide from.
        hintPanel.positionFromTop(-0.4f);
        hintPanel.hidden = true;

        hint = Master.FONT1.addTextInstance("0", 0, 0, 0.8f * Master.uiScale, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        hint.parentUIObject = hintPanel;
        hint.positionFromBottom(0.05f);
        hint.hidden = true;

        arrow = Master.UI_ATLAS1.addSprite("Arrow1.png", 0, 0, 01);
        arrow.setSize(arrow.width * Master.uiScale, arrow.height * Master.uiScale);
        arrow.positionFromTop(-0.4f);
        arrow.hidden = true;
        arrow.centerize();
        arrow.positionCenter();

        // Everything starts hidden. Since start and target alpha are both 0, Update's first frames
        // also keep the alpha at 0.
        SetHiddenMessage(true);
    }

    public static void ShowMessage(string text)
    {
        ShowMessage(0.3f, text);
    }

    public static void ShowMessage(float topOffset, string text)
    {
        // Only the default offset of 0.3 is moved up to 0.15 on square screens; any other offset
        // is used unchanged.
        if (Camera.main.aspect == 1 && topOffset == 0.3f)
        {
            topOffset -= 0.15f;
        }
 

       
        PlayDialogue();
        btn.disabled = false;
        messageOpened = true;

        textPanel.positionFromTop(topOffset);

        // The final step relabels the button and widens it by 15% from the size stored at
        // Initialize. Other steps restore that stored size, so repeated calls never compound the
        // widening.
        if (state == State.STEP_29)
        {
            btn.text.text = "Main menu";

            btn.setSize(btnSize.x * 1.15f, btnSize.y);
        }
        else
        {
            btn.text.text = "Continue";
            btn.setSize(btnSize.x, btnSize.y);
        }

        btn.text.refreshPosition();

        message.text = text;
        SetHiddenMessage(false);
        startAlpha = 0;
        targetAlpha = 1;
        fadeCounter = 0;
    }

    public static void CloseMessage()
    {
        StopDialogue();
        messageOpened = false;
        startAlpha = 1;
        targetAlpha = 0;
        fadeCounter = 0;
        messageCLosed = true;
    }

    /// <summary>
    /// Hides the message at once with no fade, but still sets the closed flag that the tutorial
    /// polls. Any fade already in progress keeps writing alpha to the now hidden objects.
    /// </summary>
    public static void CloseMessageInstant()
    {
        StopDialogue();
        messageOpened = false;
        messageCLosed = true;
        message.hidden = true;
        textPanel.hidden = true;
        btn.hidden = true;
        btn.text.hidden = true;
    }

	/// <summary>
	/// The hint height is a fraction of screen height chosen by text length: 0.26 for up to 30
	/// characters, 0.22 for up to 65, and 0.1775 above that.
	/// </summary>
	public static void ShowHint(string text, float additionalOffset = 0f)
	{
        float topFactor = 0.26f;
        if (text.Length > 30)
        {
            topFactor = 0.22f;
        }
        if (text.Length > 65)
        {
            topFactor = 0.1775f;
           
        }
		// The height is then scaled by 1 - 1.5 * (0.75 - aspect). At aspect 0.75 it is unchanged;
		// at 0.5625 the factor is 0.71875, so 0.26 becomes about 0.187; at aspect 1 the factor is
		// 1.375.
		topFactor *= 1-(1.5f*(0.75f - Camera.main.aspect));

        // The panel snaps back to its offscreen start before each slide, so every hint enters from
        // the same place. additionalOffset is passed here as given, then scaled below as a
        // fraction of screen width for the target x.
        hintPanel.positionFromTop(-0.4f, additionalOffset);
        
        additionalOffset *= Screen.width;


        float heightpos = Screen.height * topFactor;

        if (Camera.main.aspect == 1 && text.Length > 65)
        {
            heightpos *= 0.975f;
        }
        
		// Tweens over 0.3 to a horizontally centred x, plus any extra offset, at the computed
		// height.
		hintPanel.positionTo(0.3f, new Vector3((Screen.width - hintPanel.width)/2 + additionalOffset , heightpos, hintPanel.localPosition.z), Easing.Linear.easeIn);
        hint.text = text;
        hintPanel.hidden = false;
        hint.hidden = false;
    }

    /// <summary>
    /// Slides the panel to 0.4 of screen height, multiplied by 1.15 on square screens, but leaves
    /// it visible; CloseHintInstant is the version that hides it. The null check lets both run
    /// before Initialize.
    /// </summary>
    public static void CloseHint()
    {
        if (hintPanel != null)
        {
            float heightpos = Screen.height * 0.4f;

            if (Camera.main.aspect == 1)
            {
                heightpos *= 1.15f;
            }
         
			hintPanel.positionTo(0.3f, new Vector3((Screen.width - hintPanel.width) /2 , heightpos, hintPanel.localPosition.z), Easing.Linear.easeIn);
        }
    }

    public static void CloseHintInstant()
    {
        if (hintPanel != null)
        {
            hintPanel.hidden = true;
            hint.hidden = true;
            hintPanel.positionFromTop(-0.4f);
        }
    }

    /// <summary>
    /// The parameter named state shadows the static tutorial step field inside this method.
    /// </summary>
    public static void SetHiddenMessage(bool state)
    {
        textPanel.hidden = state;
        message.hidden = state;
        btn.hidden = state;
        btn.text.hidden = state;
    }

    public static void SetArrowHidden(bool state)
    {
        arrow.hidden = state;
    }

    public static void UpdateAlphaMessage(float a)
    {
        textPanel.color = new Color(textPanel.color.r, textPanel.color.g, textPanel.color.b, a);
        message.color = new Color(message.color.r, message.color.g, message.color.b, a);
        btn.color = new Color(btn.color.r, btn.color.g, btn.color.b, a);
        btn.text.color = new Color(btn.text.color.r, btn.text.color.g, btn.text.color.b, a);
    }

    public static void Update()
    {
        if (arrow == null)
            return;

        // Once fadeCounter reaches 1 it stops advancing, so the last alpha holds until ShowMessage
        // or CloseMessage resets the counter.
        if (fadeCounter < 1)
        {
            fadeCounter += Time.deltaTime * FADE_SPEED;
            float alpha = Mathf.Lerp(startAlpha, targetAlpha, fadeCounter);
            UpdateAlphaMessage(Mathf.Clamp01(alpha));
        }

        if (hint.hidden == false)
            hint.color = Color.Lerp(Color.clear, Color.black, 0.4f + Mathf.PingPong(Time.time, 0.6f));

        // While a message is open, this pulse between 70% and 100% is applied after the fade, so
        // it overrides the faded alpha for the button and its label.
        if (messageOpened && !btn.hidden)
        {
            btn.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));
            btn.text.color = Color.Lerp(Color.clear, Color.white, 0.7f + Mathf.PingPong(Time.time, 0.3f));
        }

        UpdateArrow();
    }

    public static bool CheckForMessageCLosedAndReset()
    {
        bool result = messageCLosed;
        messageCLosed = false;
        return result;
    }

    /// <summary>
    /// The arrow's rest point is moved by 10% of screen width, d, along the angle's direction, and
    /// it bobs between that point and a second one at 2d. For example, with angle 0 on a screen
    /// 1000 wide, it moves between x+100 and x+200. position.y is negated before use, and the arrow
    /// fades in over 0.25 seconds.
    /// </summary>
    public static void ShowArrow(Vector2 position, float angle)
    {
        arrowStarted = true;
        arrowAlphaTimer = 1;
        arrowAlphaDirection = 1;
        arrowTimer = 0;
        arrow.hidden = false;
        Vector3 offset = -new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
        arrow.localPosition = new Vector3(position.x, -position.y, arrow.localPosition.z);
        arrow.eulerAngles = new Vector3(0, 0, angle + 180);
        float offsetDist = Screen.width * 0.1f;
        arrowStartPos = arrow.localPosition - offset * offsetDist;
        arrowEndPos = arrowStartPos - offset * offsetDist;
    }

    /// <summary>
    /// Motion stops immediately, then the alpha counts down over 0.25 seconds before UpdateArrow
    /// hides the arrow.
    /// </summary>
    public static void HideArrow()
    {
        arrowStarted = false;
        arrowAlphaTimer = 1;
        arrowAlphaDirection = -1;
    }

    public static void HideArrowInstant()
    {
        arrowStarted = false;
        arrow.hidden = true;
    }

    static void UpdateArrow()
    {
        // With the speed of 3 and PingPong over a range of 1, a full bob out and back takes 2/3 of
        // a second.
        arrowTimer += Time.deltaTime * 3f;

        if (arrowStarted)
        {
            arrow.localPosition = Vector3.Lerp(arrowStartPos, arrowEndPos, Mathf.PingPong(arrowTimer, 1));
            // z is forced to -600 on every frame, whatever the z of the start and end positions.
            arrow.localPosition = new Vector3(arrow.localPosition.x, arrow.localPosition.y, -600);
        }

        if (arrowAlphaTimer > 0)
        {
            Color c = arrow.color;

            if (arrowAlphaDirection == -1)
                c.a = arrowAlphaTimer;
            else
                c.a = 1 - arrowAlphaTimer;
            arrow.color = c;
            arrowAlphaTimer -= Time.deltaTime * 4;

            // Only a fade-out hides the arrow at the end; a fade-in just stops at full alpha.
            if (arrowAlphaTimer <= 0 && arrowAlphaDirection == -1)
                arrow.hidden = true;
        }
    }

    public static void PlayDialogue()
    {
    }

    public static void PauseDialogue()
    {
        voiceSource.Pause();
    }

    public static void StopDialogue()
    {
        voiceSource.Stop();
    }
}
