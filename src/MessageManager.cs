/*
 * Drives a top-of-screen message ticker that a tap can pull down into a full panel. The singleton
 * MessageManager keeps a list of Message texts sorted by priority. Its Update method must be
 * called every frame to scroll the closed ticker and to detect taps, and its FixedUpdate slides
 * the background sprite while the panel is opening or closing. PanelState moves through CLOSED,
 * OPENING, OPENED and CLOSING in that order. On opening, the texts are laid out one per row; on
 * closing, they are rebuilt from their text so they return to ticker form.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MessageManager {

    public enum PanelState { CLOSED, OPENING, OPENED, CLOSING }
    public PanelState panelState;
    public List<Message> messages;
    private static MessageManager messageManager;
    private UISprite bgSprite;
    /// <summary>
    /// Tap zone that opens the panel: the top 8% of the screen, sized from the screen dimensions at
    /// the time the manager was created.
    /// </summary>
    private Rect openRect = new Rect(Screen.width * 0.0f, Screen.height * 0.0f, Screen.width * 1, Screen.height * 0.08f);
    /// <summary>
    /// Tap zone that closes the opened panel: the top third of the screen.
    /// </summary>
    private Rect closeRect = new Rect(Screen.width * 0.0f, Screen.height * 0.0f, Screen.width * 1, Screen.height * 0.33f);
    private bool enabled;
    private float verticalScroll = 0;
    private Vector2 lastTouchPos = Vector2.zero;
    private float delta = 0;
    private int amountLines;
    private Vector2 scrollStartTouchPosition = Vector2.zero;
    private Vector3 lastUsedPosition = Vector3.zero;
    private Vector3 startTouchPosition;

    private MessageManager() {
        enabled = false;
        messages = new List<Message>();
    }

    public static MessageManager Instance() {
        if (messageManager == null) {
            messageManager = new MessageManager();
        }
        return messageManager;
    }

    public void Update() {
        if (!enabled) {
            return;
        }
        if (Input.GetMouseButtonDown(0)) {
            startTouchPosition = Master.InvertedPosition(Input.mousePosition);
        }

        // The horizontal scroll reads the second-to-last entry, so a single message is put in the
        // list twice to give it a neighbour.
        if (messages.Count == 1) {
            Message msg = messages[0];
            messages.Add(msg);
        }
        // Runs only on even frames but moves by Time.deltaTime, so the ticker travels about half
        // as far per second as the rate in ScrollListHorizontal suggests.
        if (panelState == PanelState.CLOSED) {
            if (Time.frameCount % 2 == 0)
                ScrollListHorizontal();
        }
        // A tap counts only if both the press and the release fall inside the zone, so a drag that
        // starts elsewhere does nothing. No tap opens the panel while a level window is showing.
        if (Input.GetMouseButtonUp(0) && panelState == PanelState.CLOSED && !LevelState.windowVisible) {
            if (openRect.Contains(Master.InvertedPosition(Input.mousePosition)) && openRect.Contains(startTouchPosition)) {
                Open();
            }
        }
        if (Input.GetMouseButtonUp(0) && panelState == PanelState.OPENED) {
            if (closeRect.Contains(Master.InvertedPosition(Input.mousePosition)) && closeRect.Contains(startTouchPosition)) {
                Close();
            }
        }
    }

    public void FixedUpdate() {
        if (panelState == PanelState.OPENING) {
            OpeningPanel();
        }
        else if (panelState == PanelState.CLOSING) {
            ClosingPanel();
        }
    }

    public void AddMessage(string message, int priority) {
        messages.Add(new Message(message, priority));
        // OrderBy is stable, so messages with equal priority keep the order in which they were
        // added, and lower numbers come first.
        messages = messages.OrderBy(m => m.priority).ToList();
    }

    public void CleanMessages() {
        foreach(Message message in messages){
            message.text.destroy();
        }
        messages.Clear();
    }

    public void ToggleVisible(bool state) {
        if (bgSprite == null) {
            // The background sprite is created once, on the first call, and moved up by 0.76 of
            // its height so that most of it sits above the top edge while the panel is closed.
            bgSprite = Master.UI_ATLAS1.addSprite("panel1.png", 0, 0, 6);
            bgSprite.setSize(bgSprite.width * Master.uiScale, bgSprite.height * Master.uiScale);
            bgSprite.position += new Vector3(0, bgSprite.height * 0.76f, 0);
        }
        bgSprite.hidden = !state;
        foreach (Message message in messages) {
            message.text.hidden = !state;
        }
        enabled = state;
    }

    public void AddRandomMessage() {
        int randomMessageIndex = Random.Range(0, TuningParameters.MESSAGES.Length);
        AddMessage(TuningParameters.MESSAGES[randomMessageIndex], 1);
    }

    private void Open() {
        foreach (Message message in messages) {
            message.text.hidden = true;
        }
        panelState = PanelState.OPENING;
    }

    private void OpeningPanel() {
        // Slides down by half the screen height per second. Once it is within 2% of the top, the
        // messages are laid out and shown.
        bgSprite.position -= new Vector3(0, Time.deltaTime * Screen.height * 0.5f, 0);
        if (bgSprite.position.y < Screen.height * 0.02f) {
            float startX = -Screen.width * 0.29f;
            float sepX = Screen.width * 0.095f;
            Master.FONT1.wrapMode = UITextLineWrapMode.MinimumLength;
            Master.FONT1.lineWrapWidth = 310;
            if(Camera.main.aspect >= 0.75f){
                Master.FONT1.lineWrapWidth = 380;
            }
            Debug.Log(Camera.main.aspect);
            for (int i = 0; i < messages.Count; i++) {
                // The ticker prefix is swapped for "+ " and each text gets its own row, spaced
                // 9.5% of the screen width apart and starting 29% of the width above centre. Line
                // wrapping is turned on just for this layout and turned off again afterwards.
                messages[i].text.text = messages[i].text.text.Replace(Message.LINE_START, "+ ");
                messages[i].text.localPosition = new Vector3(Screen.width * 0.01f, startX, messages[i].text.localPosition.z);
                startX += sepX;
                amountLines++;
                Master.FONT1.updateText(messages[i].text);
            }
            Master.FONT1.wrapMode = UITextLineWrapMode.None;
            foreach (Message message in messages) {
                message.text.hidden = false;
            }
            panelState = PanelState.OPENED;
        }
    }

    private void Close() {
        foreach (Message message in messages) {
            message.text.hidden = true;
        }

        panelState = PanelState.CLOSING;
    }

    private void ClosingPanel() {
        // Slides back up. When it is past 0.75 of its height, each text is destroyed and re-added
        // at priority 1, and the Message constructor turns "+ " back into the ticker prefix and
        // restores their horizontal order.
        bgSprite.position += new Vector3(0, Time.deltaTime * Screen.height * 0.5f, 0);
        if (bgSprite.position.y > bgSprite.height * 0.75f) {
            ArrayList messageList = new ArrayList();
            for (int i = 0; i < messages.Count; i++) {
                messageList.Add(messages[i].text.text);
            }
            CleanMessages();
            foreach (string message in messageList) {
                AddMessage(message, 1);
            }
            panelState = PanelState.CLOSED;
        }
    }

    /// <summary>
    /// Moves every text left by 70 × deltaTime. A text whose right edge has passed the left side of
    /// the screen goes to the end of the list and is placed just after the previous last text.
    /// </summary>
    private void ScrollListHorizontal() {
        for (int i = 0; i < messages.Count; i++) {
            lastUsedPosition = messages[i].text.localPosition;
            lastUsedPosition -= new Vector3(Time.deltaTime * 70, 0, 0);
            messages[i].text.localPosition = lastUsedPosition;
            if (lastUsedPosition.x + messages[i].text.width < 0) {
                Message msg = messages[i];
                messages.RemoveAt(i);
                messages.Add(msg);
                float lastX = messages[messages.Count-2].text.localPosition.x + messages[messages.Count-2].text.width;
                float offset = 0;
                // With fewer than three messages, the gap could leave the recycled text visible at
                // once, so it is pushed out to the right screen edge instead. For example, if the
                // last text ends at x = 300 on an 800-wide screen, it restarts at 800.
                if (messages.Count < 3 && lastX < Screen.width) {
                    offset = Screen.width - lastX;
                }
                msg.text.localPosition = new Vector3(lastX + offset, msg.text.localPosition.y, msg.text.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Drag-to-scroll for the opened list. Each drag step is limited to 300 pixels, and a step is
    /// dropped if it would push past the content height or above the top by more than 20% of the
    /// screen. After release, an overshoot springs back by 20% of the excess per call, and
    /// otherwise the motion fades out until it is below 0.05.
    /// </summary>
    private void ScrollListVertical() {
        float totalHeight = amountLines * Screen.height * 0.07f;
        if (Input.GetMouseButton(0)) {
            if(scrollStartTouchPosition == Vector2.zero){
                scrollStartTouchPosition = Input.mousePosition;
            }
            if(((Vector2)Input.mousePosition - scrollStartTouchPosition).sqrMagnitude > 0.036f * Screen.height){
                Vector2 currentTouchPos = Input.mousePosition;
                if (lastTouchPos == Vector2.zero) {
                    lastTouchPos = currentTouchPos;
                }

                delta = currentTouchPos.y - lastTouchPos.y;
                delta = Mathf.Clamp(delta, -300, 300);
                if (delta + verticalScroll > totalHeight + Screen.height * 0.2f) {
                    delta = 0;
                }
                if (delta + verticalScroll < -Screen.height * 0.2f) {
                    delta = 0;
                }
                lastTouchPos = currentTouchPos;
            }
        }

        if (delta != 0) {
            verticalScroll += delta;
            foreach (Message message in messages) {
                message.text.position += new Vector3(0, delta, 0);
            }
        }

        if (Input.GetMouseButton(0) == false) {
            scrollStartTouchPosition = Vector2.zero;
            lastTouchPos = Vector2.zero;

            if (verticalScroll > totalHeight) {
                delta = (totalHeight - verticalScroll) * 0.2f;
            }
            else if (verticalScroll < 0) {
                delta = (0 - verticalScroll) * 0.2f;
            }
            else {
                delta = Mathf.Lerp(delta, 0, 3 * Time.deltaTime);
            }
            if (Mathf.Abs(delta) < 0.05f) {
                delta = 0;
            }
        }
    }
}

/// <summary>
/// One ticker entry. The constructor places its text at the top left, shifted right by the summed
/// widths of the texts already in the manager, so that new entries line up after the existing ones.
/// </summary>
public class Message{
    public static string LINE_START = "  -  ";
    public int priority;
    public UITextInstance text;
    public string message = string.Empty;
    public Message(string message, int priority) {
        this.message = message;
        this.priority = priority;
        float totX = 0;
        foreach(Message msg in MessageManager.Instance().messages){
            totX += msg.text.width;
        }
        // Strips the "+ " used in the opened panel, so text taken back from an opened entry gets
        // the ticker prefix and not both.
        message = message.Replace("+ ", string.Empty);
        text = Master.FONT1.addTextInstance(Message.LINE_START + message, 0, 0, 0.6f * Master.uiScale, 3, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
        text.positionFromTopLeft(0.005f, 0.01f);
        text.localPosition += new Vector3(totX,0,0);
    }

}
