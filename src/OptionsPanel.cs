/*
 * Builds and runs a modal options window with sound and music toggles, a quality selector and a
 * credits page, all drawn through the project's UI sprite and text managers. The constructor hides
 * any open tutorial message or arrow, and CreatePanel sets LevelState.windowVisible and wires each
 * button to a delegate. A local flag shared by the Back and Credits delegates records whether the
 * credits page is showing, so Back either leaves the credits or closes the window.
 * CleanOptionsMenu, reached through Back or Escape in Update, restores the tutorial, clears the
 * window flag, sets ready and destroys the widgets. Quality changes are reported through static
 * flags.
 */
using UnityEngine;

public class OptionsPanel
{
	private UIButton backBtn;
	
	private UIButton creditsBtn;
	
	private UIButton musicButton;
	
	private UIButton soundButton;
	
	private UIButton qualityBtn;
	
	private UISprite windowBG;
	
	private UISprite nameBanner;
	
	private UISprite soundOff;
	
	private UISprite musicOff;
	
	private UITextInstance creditsTextHeader;
	
	private UITextInstance creditsTextC1;
	
	private UITextInstance creditsTextC2;
	
	private UITextInstance creditsTextC3;
	
	private UITextInstance creditsTextC4;
	
	private UITextInstance smallHeader;
	
	private UITextInstance soundLbl;
	
	private UITextInstance musicLbl;
	
	private UITextInstance qualityText;
	
	private UITextInstance qualityLbl;
	
	public bool ready;
	
	public OptionsPanel()
	{
		// The pause here is matched by CleanOptionsMenu, which resumes the dialogue and shows the
		// message and arrow again under the same checks.
		if (Tutorial.messageOpened)
		{
			Tutorial.PauseDialogue();
			Tutorial.SetHiddenMessage(true);
		}
		if (Tutorial.arrowStarted)
		{
			Tutorial.SetArrowHidden(true);
		}
		this.CreatePanel();
	}
	
	/// <summary>
	/// Static and only ever set true in this class, in CleanOptionsMenu, when the closing panel had
	/// its quality changed.
	/// </summary>
	public static bool panelClosedAfterQualityChange = false;
	
	/// <summary>
	/// Per-panel record that the quality button was pressed; CleanOptionsMenu moves it into
	/// panelClosedAfterQualityChange and clears it.
	/// </summary>
	private bool qualityChanged;
	
	/// <summary>
	/// Set on each quality press and cleared when the panel closes, so it only marks a press in the
	/// panel that is open now.
	/// </summary>
	public static bool qualityPressed;
	
	public void CreatePanel()
	{
		LevelState.windowVisible = true;
		// True while the credits page is shown. Both button delegates capture this local, so it
		// lives as long as they do.
		bool flag = false;
		
		// These defaults are replaced below from Profile before the labels are created.
		string text = "Sound ON";
		
		string text2 = "Music ON";
		this.windowBG = ((UISpriteManager)Master.UI_ATLAS2).addSprite("panel2.png", 0, 0, 8);
		this.windowBG.setSize(this.windowBG.width * Master.uiScale2 * 1.1f, this.windowBG.height * Master.uiScale2 * 1.1f);
		float positionFromTop = 0.2f;
		// On a square screen the window sits nearer the top, at 0.05 instead of 0.2.
		if (Camera.main.aspect == 1f)
		{
			positionFromTop = 0.05f;
		}
		this.windowBG.positionFromTop(positionFromTop);
		this.nameBanner = ((UISpriteManager)Master.UI_ATLAS2).addSprite("NameFlagMid.png", 0, 0, 5);
		this.nameBanner.setSize(this.nameBanner.width * 1.4f * Master.uiScale2, this.nameBanner.height * Master.uiScale2);
		this.nameBanner.parentUIObject = this.windowBG;
		this.nameBanner.positionFromTop(-0.05f, 0f);
		this.smallHeader = Master.FONT1.addTextInstance("Options", 0f, 0f, 0.6f * Master.uiScale2, 2, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		this.smallHeader.parentUIObject = this.nameBanner;
		this.smallHeader.positionFromCenter(0.02f, 0f);
		this.soundButton = UIButton.create(Master.UI_ATLAS3, "Soundbutton.png", "Soundbutton.png", 0, 0, 5);
		this.soundButton.setSize((float)this.soundButton.width * Master.uiScale2, (float)this.soundButton.height * Master.uiScale2);
		this.soundButton.parentUIObject = this.windowBG;
		this.soundButton.positionFromTopLeft(0.23f, 0.1f);
		// No touch-down sound; a click plays only when sound has just been turned back on.
		this.soundButton.touchDownSound = null;
		// The delegate uses soundLbl and soundOff, which are created further down. That works
		// because it only runs on a touch, after CreatePanel has finished.
		this.soundButton.onTouchUpInside += delegate(UIButton a)
		{
			if (Profile.SoundOn)
			{
				Profile.SoundOn = false;
				SoundManager.Instance().MuteEffectSounds();
				this.soundLbl.text = "Sound OFF";
				this.soundOff.hidden = false;
			}
			else
			{
				Profile.SoundOn = true;
				SoundManager.Instance().UnMuteEffectSounds();
				this.soundLbl.text = "Sound ON";
				this.soundOff.hidden = true;
				SoundManager.Instance().PlaySoundClip("Negative Click_softer", false);
			}
		};
		if (Profile.SoundOn)
		{
			text = "Sound ON";
		}
		else
		{
			text = "Sound OFF";
		}
		if (Profile.MusicOn)
		{
			text2 = "Music ON";
		}
		else
		{
			text2 = "Music OFF";
		}
		this.soundLbl = Master.FONT1.addTextInstance(text, 0f, 0f, 0.8f * Master.uiScale2, 2, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		this.soundLbl.parentUIObject = this.soundButton;
		this.soundLbl.positionFromLeft(0f, 1.3f);
		// The crossed-out overlay sits on the button's center and is shown only while sound is
		// off.
		this.soundOff = ((UISpriteManager)Master.UI_ATLAS3).addSprite("SoundOff.png", 0, 0, 5);
		this.soundOff.setSize(this.soundOff.width * Master.uiScale2, this.soundOff.height * Master.uiScale2);
		this.soundOff.parentUIObject = this.soundButton;
		this.soundOff.positionFromCenter(0f, 0f);
		if (Profile.SoundOn)
		{
			this.soundOff.hidden = true;
		}
		this.musicButton = UIButton.create(Master.UI_ATLAS3, "MusicButton.png", "MusicButton.png", 0, 0, 5);
		this.musicButton.setSize((float)this.musicButton.width * Master.uiScale2, (float)this.musicButton.height * Master.uiScale2);
		this.musicButton.parentUIObject = this.windowBG;
		this.musicButton.positionFromTopLeft(0.43f, 0.1f);
		this.musicButton.onTouchUpInside += delegate(UIButton a)
		{
			if (Profile.MusicOn)
			{
				Profile.MusicOn = false;
				SoundManager.Instance().MuteBackgroundSound();
				this.musicLbl.text = "Music OFF";
				this.musicOff.hidden = false;
			}
			else
			{
				Profile.MusicOn = true;
				SoundManager.Instance().UnMuteBackgroundSound();
				this.musicLbl.text = "Music ON";
				this.musicOff.hidden = true;
			}
		};
		this.musicLbl = Master.FONT1.addTextInstance(text2, 0f, 0f, 0.8f * Master.uiScale2, 2, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		this.musicLbl.parentUIObject = this.musicButton;
		this.musicLbl.positionFromLeft(0f, 1.3f);
		// Music reuses the SoundOff.png overlay and follows the same show-when-off rule.
		this.musicOff = ((UISpriteManager)Master.UI_ATLAS3).addSprite("SoundOff.png", 0, 0, 5);
		this.musicOff.setSize(this.musicOff.width * Master.uiScale2, this.musicOff.height * Master.uiScale2);
		this.musicOff.parentUIObject = this.musicButton;
		this.musicOff.positionFromCenter(0f, 0f);
		if (Profile.MusicOn)
		{
			this.musicOff.hidden = true;
		}
		
		// Quality Level Stuff
		this.qualityBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 1);
		this.qualityBtn.setSize((float)this.qualityBtn.width * Master.uiScale2, (float)this.qualityBtn.height * Master.uiScale2);
		this.qualityBtn.parentUIObject = this.windowBG;
		this.qualityBtn.positionFromTopRight(0.63f, 0.0745f);
		// Each press cycles Medium to High to Low to Medium. Any other level goes to Medium.
		this.qualityBtn.onTouchUpInside += delegate(UIButton a)
		{
			qualityChanged = true;
			qualityPressed = true;
			if(Quality.LEVEL == Quality.QualityType.Medium) {
				Quality.LEVEL		= Quality.QualityType.High;
				this.qualityLbl.text	="High";
			} else if(Quality.LEVEL == Quality.QualityType.High) {
				Quality.LEVEL		= Quality.QualityType.Low;
				this.qualityLbl.text	="Low";
				
			} else {
				Quality.LEVEL		= Quality.QualityType.Medium;
				this.qualityLbl.text	="Medium";
			}
		};
		
		this.qualityText = Master.FONT1.addTextInstance("Quality Setting:", 0f, 0f, 0.8f * Master.uiScale2, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		this.qualityText.parentUIObject = this.windowBG;
		this.qualityText.positionFromTop(0.646f, -0.2f);
		// The label starts from the enum name, and the delegate's text labels match those names.
		this.qualityLbl = Master.FONT2.addTextInstance(Quality.LEVEL.ToString(), 0f, 0f, 0.8f * Master.uiScale2, 1, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		this.qualityLbl.parentUIObject = this.qualityBtn;
		this.qualityLbl.positionFromCenter(0f, 0f);
		// Quality can only be changed from the main menu. Elsewhere the button and its value are
		// hidden, and the caption becomes a smaller, re-centred hint.
		if (Master.activeGameState == Master.State.MainMenuState)
		{
			this.qualityText.text = "Quality Setting:";
			this.qualityBtn.hidden = false;
			this.qualityLbl.hidden = false;
			
		} else {
			this.qualityText.positionFromTop(0.646f, -0.0f);
			this.qualityText.textScale = 0.63f * Master.uiScale2;
			this.qualityText.text = "Return to the main menu first\nin order to change quality settings. ";
			this.qualityBtn.hidden = true;
			this.qualityLbl.hidden = true;
		}
		
		// Credits widgets are made now but kept hidden until the Credits button shows them.
		// Columns C1 and C3 hold white headings and C2 and C4 hold black names at the same
		// positions. The leading newline in each name column puts its first name one line below
		// its heading.
		this.creditsTextHeader = Master.FONT2.addTextInstance("A Bluefin Interactive Game", 0f, 0f, 0.73f * Master.uiScale2, 5, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		this.creditsTextHeader.parentUIObject = this.windowBG;
		this.creditsTextHeader.positionFromTop(0.04f, 0f);
		this.creditsTextHeader.hidden = true;
		this.creditsTextC1 = Master.FONT1.addTextInstance("Producer\n\n\nGame Design\n\n\n\nArt\n\n\n\n3D Art", 0f, 0f, 0.58f * Master.uiScale2, 5, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		this.creditsTextC1.parentUIObject = this.windowBG;
		this.creditsTextC1.positionFromTopLeft(0.145f, 0.075f);
		this.creditsTextC1.hidden = true;
		this.creditsTextC2 = Master.FONT1.addTextInstance("\nAlan Brooks\n\n\nNora Fielding\nPeter Lindqvist\n\n\nPeter Lindqvist\nHugo Marsh\n\n\nTom Ashby", 0f, 0f, 0.58f * Master.uiScale2, 5, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		this.creditsTextC2.parentUIObject = this.windowBG;
		this.creditsTextC2.positionFromTopLeft(0.145f, 0.075f);
		this.creditsTextC2.hidden = true;
		this.creditsTextC3 = Master.FONT1.addTextInstance("Programming\n\n\n\n\n\n\n\nMusic and sound", 0f, 0f, 0.58f * Master.uiScale2, 5, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		this.creditsTextC3.parentUIObject = this.windowBG;
		this.creditsTextC3.positionFromTopLeft(0.145f, 0.53f);
		this.creditsTextC3.hidden = true;
		this.creditsTextC4 = Master.FONT1.addTextInstance("\nAlan Brooks\nIan Crowley\nR. Oakes\nLars Fenwick\nPeter Lindqvist\n\n\n\nOwen Hale", 0f, 0f, 0.58f * Master.uiScale2, 5, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		this.creditsTextC4.parentUIObject = this.windowBG;
		this.creditsTextC4.positionFromTopLeft(0.145f, 0.53f);
		this.creditsTextC4.hidden = true;
		this.backBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 5);
		this.backBtn.addText(Master.FONT2, "Back", 0.8f * Master.uiScale2, Color.white);
		this.backBtn.setSize((float)this.backBtn.width * 1f * Master.uiScale2, (float)this.backBtn.height * 1f * Master.uiScale2);
		this.backBtn.parentUIObject = this.windowBG;
		this.backBtn.positionFromBottom(0.026f, 0.24f);
		// Always saves and flushes the profile. On the main page it closes the window; on the
		// credits page it restores the main page instead.
		this.backBtn.onTouchUpInside += delegate(UIButton a)
		{
			Profile.SaveBasics();
			Profile.Flush();
			if (!flag)
			{
				this.CleanOptionsMenu();
			}
			else
			{
				this.creditsTextHeader.hidden = true;
				this.creditsTextC1.hidden = true;
				this.creditsTextC2.hidden = true;
				this.creditsTextC3.hidden = true;
				this.creditsTextC4.hidden = true;
				this.nameBanner.hidden = false;
				this.smallHeader.hidden = false;
				this.soundButton.hidden = false;
				this.soundLbl.hidden = false;
				this.musicButton.hidden = false;
				this.musicLbl.hidden = false;
				flag = false;
				this.creditsBtn.hidden = false;
				this.creditsBtn.text.hidden = false;
				
				this.qualityBtn.hidden = false;
				this.qualityLbl.hidden = false;
				this.qualityText.hidden = false;
				
				// The off overlays are shown again only for muted channels, because the Credits
				// button hid them.
				if (!Profile.SoundOn)
				{
					this.soundOff.hidden = false;
				}
				if (!Profile.MusicOn)
				{
					this.musicOff.hidden = false;
				}
				this.backBtn.text.text = "Back";
				// Runs again because qualityBtn and qualityLbl were just shown. Outside the main
				// menu they must stay hidden behind the hint.
				if (Master.activeGameState == Master.State.MainMenuState)
				{
					this.qualityText.text = "Quality Setting:";
					this.qualityBtn.hidden = false;
					this.qualityLbl.hidden = false;
					
				} else {
					this.qualityText.positionFromTop(0.646f, -0.0f);
					this.qualityText.textScale = 0.63f * Master.uiScale2;
					this.qualityText.text = "Return to the main menu first\nin order to change quality settings. ";
					this.qualityBtn.hidden = true;
					this.qualityLbl.hidden = true;
				}
			}
		};
		this.creditsBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 5);
		this.creditsBtn.addText(Master.FONT2, "Credits", 0.8f * Master.uiScale2, Color.white);
		this.creditsBtn.setSize((float)this.creditsBtn.width * 1f * Master.uiScale2, (float)this.creditsBtn.height * 1f * Master.uiScale2);
		this.creditsBtn.parentUIObject = this.windowBG;
		this.creditsBtn.positionFromBottom(0.026f, -0.24f);
		// Shows the credits by hiding every main-page control, including the off overlays. Back
		// undoes each of these steps.
		this.creditsBtn.onTouchUpInside += delegate(UIButton a)
		{
			this.creditsTextHeader.hidden = false;
			this.creditsTextC1.hidden = false;
			this.creditsTextC2.hidden = false;
			this.creditsTextC3.hidden = false;
			this.creditsTextC4.hidden = false;
			this.nameBanner.hidden = true;
			this.smallHeader.hidden = true;
			this.soundButton.hidden = true;
			this.soundLbl.hidden = true;
			this.musicButton.hidden = true;
			this.musicLbl.hidden = true;
			flag = true;
			this.creditsBtn.hidden = true;
			this.creditsBtn.text.hidden = true;
			this.qualityBtn.hidden = true;
			this.qualityLbl.hidden = true;
			this.qualityText.hidden = true;
			if (!Profile.SoundOn)
			{
				this.soundOff.hidden = true;
			}
			if (!Profile.MusicOn)
			{
				this.musicOff.hidden = true;
			}
			// While credits are showing, Back is labelled Close. The Back handler puts the label
			// back to Back.
			this.backBtn.text.text = "Close";
		};
	}
	
	public void Update()
	{
		// Escape closes the whole panel at once, from the main page or from the credits page.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			this.CleanOptionsMenu();
		}
	}
	
	public void CleanOptionsMenu()
	{
		// The per-panel flag is copied into the static one before being cleared.
		if (qualityChanged) {
			panelClosedAfterQualityChange = true;
		}
		qualityChanged = false;	
		if (Tutorial.messageOpened)
		{
			Tutorial.PlayDialogue();
			Tutorial.SetHiddenMessage(false);
		}
		if (Tutorial.arrowStarted)
		{
			Tutorial.SetArrowHidden(false);
		}
		// ready turning true marks the panel as closed. windowVisible is cleared before the
		// widgets are destroyed.
		this.ready = true;
		LevelState.windowVisible = false;
		this.windowBG.destroy();
		this.backBtn.destroy();
		this.soundButton.destroy();
		this.soundLbl.destroy();
		this.soundOff.destroy();
		this.musicButton.destroy();
		this.musicLbl.destroy();
		this.musicOff.destroy();
		this.creditsBtn.destroy();
		this.creditsTextHeader.destroy();
		this.creditsTextC1.destroy();
		this.creditsTextC2.destroy();
		this.creditsTextC3.destroy();
		this.creditsTextC4.destroy();
		this.nameBanner.destroy();
		this.smallHeader.destroy();
		this.qualityBtn.destroy();
		this.qualityBtn = null;
		this.qualityLbl.destroy();
		this.qualityBtn = null;
		this.qualityText.destroy();
		this.qualityText = null;
		// Cleared last, so the press flag does not carry over to the next panel.
		qualityPressed = false;
	}
}
