/*
 * Models one card: its fixed data (type, category, texts and picture), a small state machine for
 * where the card is, and the scene object and text labels that draw it. The card's location is
 * held in two references to shared state objects: cardState is the settled state, and
 * changingCardState is the target of a transition in progress. The public flags combine the two.
 * Most coroutines start a transition with ChangingToCardState, move, scale or fade the object each
 * frame, and then settle with ChangeCardState unless another transition has replaced theirs. The
 * tint is recomputed from both states and from the external clickable flags, and a card saves to
 * and loads from a seven-character string.
 */
using UnityEngine;
using System.Collections;
using System.Text;

/// <summary>
/// A plain object, not a component. It owns go, the art child and five labels, builds them in
/// CreateGameObject and frees them in DestroyObjects, so its data and state can outlive its visuals
/// and be shown again later.
/// </summary>
public class Card {
	/// <summary>
	/// Written only by the Visible setter and by Reset; the Visible getter reports whether go
	/// exists instead.
	/// </summary>
	private bool visibleValue = false;
	
	public GameObject go;
	
	/// <summary>
	/// Two target spots in the hand. GetHandPosition picks one by isPlayable, so changing
	/// playability changes where the hand movement coroutines aim.
	/// </summary>
	private Vector3 unplayableHandPosition;
	private Vector3 playableHandPosition;
	/// <summary>
	/// Scale recorded right after CreateGameObject. Enlarge animations scale up from it by
	/// CARD_ENLARGE_SCALE, and shrink animations return to it.
	/// </summary>
	private Vector3 startScale;
	
	private string picturePath;
	
	/// <summary>
	/// Child object that shows the card art. Every tint change is applied to it and to go alike, so
	/// both fade together.
	/// </summary>
	private GameObject picturePlane;
		
	/// <summary>
	/// Set from outside. While it is true, Clickable and ShowAsClickable report false.
	/// </summary>
	public bool isBeingTrashed = false;
	
	/// <summary>
	/// -1 means the card has no hand slot. InHand requires zero or more, and the value is saved in
	/// a two-character field.
	/// </summary>
	private int handIndexValue = -1;
	
	/// <summary>
	/// Chooses the hand position and enables the pulsing alpha in UpdateCardColor.
	/// </summary>
	private bool isPlayable = false;
	/// <summary>
	/// Together with HasPassiveEffect and the manager's PassiveCardsFlash, this makes an in-hand or
	/// enlarged card pulse in brightness.
	/// </summary>
	private bool isPassiveEnabled = false;
	
	/// <summary>
	/// When set, UpdateCardColor dims the card to alpha 0.25 before it checks any other tint rule.
	/// </summary>
	private bool tutorialDisabledValue = false;
	
	/// <summary>
	/// Selects the base material, the background texture and the caption in CreateGameObject. Count
	/// equals 6, the number of real categories, and Count or Initial fall to the default spell
	/// look.
	/// </summary>
	public enum Category {
		Unique,
		Action,
		Spell,
		Valor,
		Grit,
		Scar,
		Count,
		
		Initial // initial value
	};
		
	/// <summary>
	/// Numeric values are saved as two characters by SaveToStringBuilder, so inserting or
	/// reordering entries changes what saved cards load as. Count equals 23, the number of real
	/// types.
	/// </summary>
	public enum Type {
		Inspire,
		Bounty,
		Double_Action,
		Improvisation,
		Mounted_move,
		Soldier_Back_Up,
		All_Retreat,		
		Shift,
		Archers_Retreat,
		Tactics,
		Protection,
		Paralyze,
		Zap,
		Trash,
		Resurrect,
		Meteor,
		Grit,
		Valor,
		Strife,
		Move_Any,
		Savage_Blows,
		Copy,
		Swap_Places,
		
		Count,
		
		Initial // initial value
	};
	
	/// <summary>
	/// One shared instance per state class. The states hold no data, and the code recognises a
	/// state by comparing references with ==.
	/// </summary>
	private static InitialCardState initialCardState = new InitialCardState();
	private static InCardPileCardState inCardPileCardState = new InCardPileCardState();
	private static InDiscardPileCardState inDiscardPileCardState = new InDiscardPileCardState();
	private static EnlargedCardState enlargedCardState = new EnlargedCardState();
	private static InHandCardState inHandCardState = new InHandCardState();
	private static FadedCardState fadedCardState = new FadedCardState();
	private static InCardScrollView inCardScrollView = new InCardScrollView();
	private static RemovedCardState removedCardState = new RemovedCardState();
	/// <summary>
	/// The order fixes the saved state number: 0 is initial, 4 is in hand and 7 is removed.
	/// Reordering changes what existing saves mean, and LoadFromString rejects any number outside 0
	/// to 7.
	/// </summary>
	private static readonly CardState[] cardStates = new CardState[] {
		initialCardState,
		inCardPileCardState,
		inDiscardPileCardState,
		enlargedCardState,
		inHandCardState,
		fadedCardState,
		inCardScrollView,
		removedCardState
	};
	/// <summary>
	/// Each subclass is a constant row of flags. Card's public properties read these flags from
	/// cardState and from changingCardState.
	/// </summary>
	private abstract class CardState {
		public abstract bool InCardPile {
			get;
		}
		public abstract bool InHand {
			get;
		}
		public abstract bool IsInDiscardPile {
			get;
		}
		public abstract bool Selected {
			get;
		}
		public abstract bool IsClickable {
			get;
		}
		public abstract bool ShowAsClickable {
			get;
		}
		public abstract bool IsEnlarged {
			get;
		}
		public abstract bool Removed {
			get;
		}
	}
	/// <summary>
	/// Reports Removed as true, so a freshly reset card counts as removed until it is placed
	/// somewhere.
	/// </summary>
	private class InitialCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return false; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool ShowAsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return false; }
		}
		public override bool Removed {
			get { return true; }
		}
	}
	private class InCardPileCardState : CardState {
		public override bool InCardPile {
			get { return true; }
		}
		public override bool InHand {
			get { return false; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return false; }
		}
		public override bool ShowAsClickable {
			get { return false; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	private class InDiscardPileCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return false; }
		}
		public override bool IsInDiscardPile {
			get { return true; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return false; }
		}
		public override bool ShowAsClickable {
			get { return false; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	/// <summary>
	/// Counts as in hand and shows as clickable, but is not clickable itself.
	/// </summary>
	private class EnlargedCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return true; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return true; }
		}
		public override bool ShowAsClickable {
			get { return true; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	/// <summary>
	/// One of only two states whose IsClickable is true; the other is the scroll view state.
	/// </summary>
	private class InHandCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return true; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return true; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
		    get { return false; }
		}
		public override bool ShowAsClickable {
			get { return true; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	/// <summary>
	/// The only state whose Selected is true. FadeOutCard settles here after destroying the
	/// visuals.
	/// </summary>
	private class FadedCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return true; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool ShowAsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return true; }
		}
		public override bool IsEnlarged {
			get { return false; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	/// <summary>
	/// Clickable and enlarged but not in hand. OnCardInScrollView enters it directly, with no
	/// animation.
	/// </summary>
	private class InCardScrollView : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return false; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return true; }
		}
		public override bool ShowAsClickable {
			get { return true; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return true; }
		}
		public override bool Removed {
			get { return false; }
		}
	}
	/// <summary>
	/// Entered by ShrinkCardToRemoveIt and by RemoveInstantly.
	/// </summary>
	private class RemovedCardState : CardState {
		public override bool InCardPile {
			get { return false; }
		}
		public override bool InHand {
			get { return false; }
		}
		public override bool IsInDiscardPile {
			get { return false; }
		}
		public override bool IsClickable {
			get { return false; }
		}
		public override bool ShowAsClickable {
			get { return false; }
		}
		public override bool Selected {
			get { return false; }
		}
		public override bool IsEnlarged {
			get { return false; }
		}
		public override bool Removed {
			get { return true; }
		}
	}
	
	/// <summary>
	/// The settled state. It is replaced only by ChangeCardState, Copy, LoadFromString and Reset.
	/// </summary>
	private CardState cardState = initialCardState;
	/// <summary>
	/// Clickability imposed by outside code through UpdateShowAsClickable and
	/// UpdateCombatShowAsClickable. Both flags must be true for Clickable.
	/// </summary>
	private bool externalShownAsClickable = true;
	private bool externalCombatShownAsClickable = true;
	/// <summary>
	/// Target of the transition in progress, or null when the card is settled. ChangeCardState
	/// clears it only when it equals the state being entered.
	/// </summary>
	private CardState changingCardState = null;
	/// <summary>
	/// True while a fade-out or shrink-away animation runs. The fade-in coroutines wait for it to
	/// clear before they rebuild the object.
	/// </summary>
	private bool isBeingDestroyed = false;
	
	/// <summary>
	/// The getter reports whether a scene object exists; the setter only stores visibleValue.
	/// </summary>
	public bool Visible {
		get {
			return (go != null);
		}
		set {
			if (visibleValue != value) {
				visibleValue = value;
			}
		}
	}

	/// <summary>
	/// True only when the card is settled as enlarged and not heading to a non-enlarged state. For
	/// example, during ShrinkCardToHand the target is in hand, so this is false even though
	/// cardState is still enlarged.
	/// </summary>
	public bool Enlarged {
		get {
			return ((changingCardState == null || changingCardState.IsEnlarged) && cardState.IsEnlarged);
		}
	}
	
	/// <summary>
	/// Looks ahead by preferring the transition target, so it turns true as soon as EnlargeCard
	/// starts.
	/// </summary>
	public bool WillBeEnlarged {
		get {
			if (changingCardState != null) {
				return changingCardState.IsEnlarged;
			} else {
				return cardState.IsEnlarged;
			}
		}
	}

	/// <summary>
	/// Requires both states to allow clicks, no destroy or trash in progress, and both external
	/// flags. A transition into a non-clickable state makes this false at once, before any
	/// movement.
	/// </summary>
	public bool Clickable {
		get {
			return ((changingCardState == null || changingCardState.IsClickable) &&
			        (cardState.IsClickable && !isBeingDestroyed && !isBeingTrashed && externalShownAsClickable) && externalCombatShownAsClickable);
		}
	}
	
	/// <summary>
	/// Like Clickable, but without the two external flags, which UpdateCardColor tests on their
	/// own.
	/// </summary>
	public bool ShowAsClickable {
		get {
			return ((changingCardState == null || changingCardState.ShowAsClickable) &&
			        (cardState.ShowAsClickable && !isBeingDestroyed) && !isBeingTrashed);
		}
	}

	public bool InDeckPile {
		get {
			return ((changingCardState == null || changingCardState.InCardPile) && cardState.InCardPile);
		}
	}
	
	/// <summary>
	/// Unlike the other flags this is an OR: it is true if either the settled or the target state
	/// is in hand, and only with a hand slot of zero or more. For example, a card moving from the
	/// pile to hand slot 2 already counts as in hand.
	/// </summary>
	public bool InHand {
		get {
			return ((changingCardState != null && changingCardState.InHand || cardState.InHand) && HandIndex >= 0);
		}
	}
		
	/// <summary>
	/// Reports the target state's flag whenever a transition is pending.
	/// </summary>
	public bool Selected {
		get {
			if (changingCardState != null) {
				return changingCardState.Selected;
			} else {
				return cardState.Selected;
			}
		}
	}
	
	public bool Discarded {
		get {
			return ((changingCardState == null || changingCardState.IsInDiscardPile) && cardState.IsInDiscardPile);
		}
	}

	public bool Removed {
		get {
			if (changingCardState != null) {
				return changingCardState.Removed;
			} else {
				return cardState.Removed;
			}
		}
	}
	
	/// <summary>
	/// True only between starting a transition into a removed state and settling there.
	/// </summary>
	public bool IsBeingRemoved {
		get {
			return (changingCardState != null && changingCardState.Removed && !cardState.Removed);
		}
	}
	
	public bool IsChangingState {
		get {
			return (changingCardState != null);
		}
	}
	
	public bool TutorialDisabled {
		get {
			return tutorialDisabledValue;
		}
		// Recolors only when the value actually changes.
		set {
			if (tutorialDisabledValue != value) {
				tutorialDisabledValue = value;
				UpdateCardColor();
			}
		}
	}
	
	public bool AmountLabelVisible {
		get; set;
	}

	public bool Moving {
		get; set;
	}
	
	public Type CardType {
		get; set;
	}
	
	public int HandIndex {
		get {
			return handIndexValue;
		}
		set {
			handIndexValue = value;
		}
	}
	
	public bool WasFreeCard {
		get; set;
	}
	
	public string Name {
		get; set;
	}
	
	public string Description {
		get; set;
	}
	
	public string Description2 {
		get; set;
	}
	
	public bool HasPassiveEffect {
		get; set;
	}

	public Category CardCategory {
		get; set;
	}
	
	/// <summary>
	/// Pads both descriptions with trailing spaces, then calls Reset so the card starts in the
	/// initial state with no hand slot. No scene object exists until CreateGameObject is called.
	/// </summary>
	public Card(Type cardType, string name, string description, string description2, Category category, string picturePath, bool hasPassiveEffect) {
		CardType = cardType;
		Name = name;
		Description = description + "             ";
		Description2 = description2 + "           ";
		CardCategory = category;
		this.picturePath = picturePath;
		HasPassiveEffect = hasPassiveEffect;
		Reset();
	}
	
	/// <summary>
	/// Builds a new card that shares this card's state object and playability and gets the given
	/// hand slot and positions. A scene object is cloned at the same position, scale and rotation
	/// only if this card has one.
	/// </summary>
	public Card Copy(int newHandIndex, Vector3 playableHandLocation, Vector3 unplayableHandLocation) {
		Card retVal = new Card(CardType, Name, Description, Description2, CardCategory, picturePath, HasPassiveEffect);
		retVal.cardState = cardState;
		retVal.playableHandPosition = playableHandLocation;
		retVal.unplayableHandPosition = unplayableHandLocation;
		retVal.isPlayable = isPlayable;
		retVal.handIndexValue = newHandIndex;
		if (go != null) {
			retVal.CreateGameObject(go.transform.position);
			retVal.go.transform.localScale = go.transform.localScale;
			retVal.go.transform.rotation = go.transform.rotation;
		}
		// A new card starts with this flag set to true, so only a false value here causes a change
		// and a recolor.
		retVal.UpdateShowAsClickable(externalShownAsClickable);
		return retVal;
	}
	
	/// <summary>
	/// Refreshes the Bounty text for combat or non-combat first, so the label is created with the
	/// right description.
	/// </summary>
	public void CreateGameObject(Vector3 location, bool inCombat) {		
		UpdateContextSensitiveDescriptions(inCombat);
		CreateGameObject(location);
	}
	
	/// <summary>
	/// Spawns the card from the prefab, lying flat toward the camera, then sizes it, skins it by
	/// category, adds the art child and the five labels, hides the labels and applies the tint.
	/// Labels become visible later, through EnlargeCard or Update.
	/// </summary>
	public void CreateGameObject(Vector3 location) {
		go = (GameObject) MonoBehaviour.Instantiate(Resources.Load("Prefabs/Card"), location, Quaternion.Euler(90.0f, 180.0f, 0.0f));

		// Scale is CARD_SIZE times ten on x and z, with y kept at 1. This value becomes
		// startScale.
		go.transform.localScale = new Vector3(TuningParameters.CARD_SIZE.x*10.0f, 1.0f, TuningParameters.CARD_SIZE.z*10.0f);

		// The collider is removed. Clicks are detected by IsClicked, which tests the mouse against
		// the card's screen rectangle.
		MonoBehaviour.Destroy(go.GetComponent<Collider>());
		startScale = go.transform.localScale;
			
		go.name = "card_" + CardType;
			
		go.transform.position = location;
		
		// Each category gets its own material and a background texture from the folder named by
		// CardManager.Prefix. Any other value, such as Count or Initial, uses the spell look.
		switch (CardCategory) {
		case Category.Action: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase1");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Action");
			break;
		}
		case Category.Spell: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase2");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Spell");
			break;
		}
		case Category.Valor: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase3");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Valor");
			break;
		}
		case Category.Grit: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase4");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Grit");
			break;
		}
		case Category.Unique: {
            go.renderer.material = (Material)Resources.Load("Materials/UI/CardBase6");
            go.renderer.material.mainTexture = (Texture)Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Unique");
			break;
		}
		case Category.Scar: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase5");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Scar");
			break;
		}
		default: {
			go.renderer.material = (Material) Resources.Load("Materials/UI/CardBase2");
			go.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/Cardbase_Spell");
			break;
		}
		}
		
		// The art plane is parented to the card and placed in local space, so it follows every
		// move and scale of go.
		picturePlane = (GameObject) MonoBehaviour.Instantiate(Resources.Load("Prefabs/CardPicture"), Vector3.zero, Quaternion.Euler(90.0f, 180.0f, 0.0f));
		picturePlane.layer = 10;
		picturePlane.transform.parent = go.transform;
		picturePlane.transform.localPosition = new Vector3(0f, 0.05f, -0.198f);
		picturePlane.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
		picturePlane.transform.localScale = new Vector3(0.833f, 1f, 0.47f);
		MonoBehaviour.Destroy(picturePlane.GetComponent<Collider>());
		
		picturePlane.name = "picture";
		// A new material for each card's art, so alpha changes on one card's picture do not reach
		// another's.
		picturePlane.renderer.material = new Material(Shader.Find("UIToolkit/Alpha Enabled (Default)"));
		picturePlane.renderer.material.mainTexture = (Texture) Resources.Load("Textures/Cards/" + CardManager.Prefix + "/" + picturePath);

		
		// Booster and strife categories state that they cannot be played; a command cost may be
		// appended below.
		string cardType = string.Empty;
		switch (CardCategory) {
			case Category.Grit:
				cardType = "Booster card - cannot be played";
				break;
			case Category.Valor:
				cardType = "Booster card - cannot be played";
				break;
			case Category.Scar:
				cardType = "Strife card - cannot be played";
				break;
			case Category.Action:
				cardType = "Tactical card";
				break;
			case Category.Unique:
				cardType = "Unique card";
				break;
			default:
				cardType = "Spell card";
				break;
		}
		
		
		nameLbl = Master.FONT2.addTextInstance(Name,0,0,0.8f*Master.uiScale,4,Color.white, UITextAlignMode.Right, UITextVerticalAlignMode.Top);
		nameLbl.positionFromTop(-0.2f);
		
		amountOfTypeLbl = Master.FONT2.addTextInstance("(0x)",0,0,0.74f*Master.uiScale,4,Color.white, UITextAlignMode.Right, UITextVerticalAlignMode.Top);
		amountOfTypeLbl.positionFromTop(-0.2f);
		amountOfTypeLbl.hidden = true;
		
		// Adds the cost only when it is 1 or more. For example, a cost of 2 on an Action card
		// reads "Tactical card - costs 2 command", while a cost of 0 leaves just the caption.
		typeLbl = Master.FONT2.addTextInstance((CardManager.GetCardTypeActionCost(CardType) < 1) ? 
												cardType : 
												cardType + 
												" - costs " + 
												CardManager.GetCardTypeActionCost(CardType) + 
												" command"
												,0,0,0.7f*Master.uiScale,4,Color.white, UITextAlignMode.Right, UITextVerticalAlignMode.Top);
		typeLbl.positionFromTop(-0.2f);
		
		// FONT1 is shared, so clamp wrapping and the wrap width are set only while the description
		// labels are created, and Character wrapping is restored afterwards.
		Master.FONT1.wrapMode = UITextLineWrapMode.Clamp;
		Master.FONT1.lineWrapWidth = GetLineWrapWidth(1);
		
		descriptionLbl = Master.FONT1.addTextInstance(Description,0,0,0.7f*Master.uiScale,4,Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		descriptionLbl.positionFromTop(-0.2f);
		descriptionLbl.refreshPosition();
		descriptionLbl.refreshAnchorInformation();
		
		descriptionLbl2 = Master.FONT1.addTextInstance(Description2,0,0,0.7f*Master.uiScale,4,Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		descriptionLbl2.positionFromTop(-0.2f);
		descriptionLbl2.refreshPosition();
		descriptionLbl2.refreshAnchorInformation();
		
		Master.FONT1.wrapMode = UITextLineWrapMode.Character;
		
		
		// The argument means hidden, so this hides the name, type and description labels. The
		// amount label was already hidden above.
		ToggleLabels(true);
		
		UpdateCardColor();
		// Lays out labels only if the card is already enlarged, then applies the tint.
		Update();
	}
	
	/// <summary>
	/// Only the Bounty text depends on context; in combat it also shows the player's current
	/// material count. The live label is updated when it exists.
	/// </summary>
	public void UpdateContextSensitiveDescriptions(bool inCombat) {
		if (CardType == Card.Type.Bounty) {
			if (inCombat) {
				Description = "If you win this battle, gain 1 gem and " + TuningParameters.BOUNTY_BONUS + " materials for use after combat. Can only be played once per battle. Your materials can never exceed " + EmperorManager.Instance().MaxMaterials() + " (currently " + Profile.material + ").";
			}
			else {
				Description = "If you win this battle, gain 1 gem and " + TuningParameters.BOUNTY_BONUS + " materials for use after combat. Can only be played once per battle. Your materials can never exceed " + EmperorManager.Instance().MaxMaterials() + ".";
			}
			
			if (descriptionLbl != null) {
				descriptionLbl.text = Description;
			}
		}
	}
	
	/// <summary>
	/// Destroys each label that exists and nulls its field, so a second call skips them. Destroying
	/// go also takes the art child with it. Data and state are untouched, so CreateGameObject can
	/// rebuild the visuals later.
	/// </summary>
	public void DestroyObjects() {
		if (nameLbl != null) {
			nameLbl.destroy();			
		}
		nameLbl = null;
		
		if (amountOfTypeLbl != null) {
			amountOfTypeLbl.destroy();			
		}
		amountOfTypeLbl = null;
		
		if (typeLbl != null) {
			typeLbl.destroy();			
		}
		typeLbl = null;
		
		if (descriptionLbl != null) {
			descriptionLbl.destroy();
		}
		descriptionLbl = null;
		
		if (descriptionLbl2 != null) {
			descriptionLbl2.destroy();
		}
		descriptionLbl2 = null;
		
		MonoBehaviour.Destroy(go);

	}
	
	/// <summary>
	/// Created in CreateGameObject, laid out by Update, and null whenever the card has no visuals.
	/// </summary>
	UITextInstance nameLbl;
	UITextInstance typeLbl;
	UITextInstance descriptionLbl;
	UITextInstance descriptionLbl2;
	UITextInstance amountOfTypeLbl;
	
	/// <summary>
	/// Lays out labels only while the card is enlarged and updateLabels is true. The tint is
	/// recomputed on every call, which keeps the pulsing tints moving when this is called
	/// repeatedly.
	/// </summary>
	public void Update(bool updateLabels = true) {
		if (Enlarged && updateLabels) {
			Vector2 ul = UpperLeftScreenPos();
			Vector2 br = BottomRightScreenPos();
			
			float width = br.x-ul.x;
			float height = br.y-ul.y;
			
			// Ratio of the current width to the fully enlarged width. Since go starts at
			// CARD_SIZE.x*10, a fully enlarged card gives 1; with an enlarge scale of 3, an
			// unenlarged card gives 1/3. Text scales by this ratio so it grows with the card.
			float scalingFactor = go.transform.localScale.x/(TuningParameters.CARD_SIZE.x*TuningParameters.CARD_ENLARGE_SCALE*10f);
			
			// Labels are laid out and shown only while go is active; otherwise all of them are
			// hidden below.
			bool hidden = go.activeSelf; 
			
			// Label should be scaled relative to the card size, so that it is readable!
			if (hidden) {
				nameLbl.textScale = 0.8f*Master.uiScale*scalingFactor;
				// Positions are fractions of the card's screen box. For a box from x=100 to x=400,
				// the name's right-aligned anchor sits at 400 - 0.08*300 = 376. Y is negated for
				// the label system's coordinates.
				nameLbl.position = new Vector3(br.x - width*0.08f, -(ul.y+height*0.01f), nameLbl.position.z);
				
				if (AmountLabelVisible) {
					amountOfTypeLbl.textScale = 1.25f*Master.uiScale*scalingFactor;
					amountOfTypeLbl.position = new Vector3(ul.x + width*0.26f, -(ul.y+height*0.45f), amountOfTypeLbl.position.z);
				}
				
				typeLbl.textScale = 0.7f*Master.uiScale*scalingFactor;
				typeLbl.position = new Vector3(br.x - width*0.08f, -(ul.y+height*0.55f), typeLbl.position.z);
				
				// The same temporary clamp wrapping of the shared FONT1 as in CreateGameObject,
				// restored after the descriptions are laid out.
				Master.FONT1.wrapMode = UITextLineWrapMode.Clamp;
				Master.FONT1.lineWrapWidth = GetLineWrapWidth(scalingFactor);
				
				descriptionLbl.textScale = 0.72f*Master.uiScale*scalingFactor;
				descriptionLbl.position = new Vector3(ul.x + width*0.1f, -(ul.y+height*0.61f), descriptionLbl.position.z);
					
				descriptionLbl2.textScale = 0.72f*Master.uiScale*scalingFactor;
				descriptionLbl2.position = new Vector3(ul.x + width*0.1f, -(ul.y+height*0.75f), descriptionLbl2.position.z);
				
				Master.FONT1.wrapMode = UITextLineWrapMode.Character;
			}
			
			// The amount label shows only while go is active and AmountLabelVisible is true.
			amountOfTypeLbl.hidden = !(hidden && AmountLabelVisible);
			typeLbl.hidden = !hidden;
			descriptionLbl.hidden = !hidden;
			descriptionLbl2.hidden = !hidden;
			nameLbl.hidden = !hidden;
			
		}
		
		UpdateCardColor();
	}
	
	/// <summary>
	/// For example, on a 1920-pixel-wide screen at factor 1 the width is 537.6 pixels.
	/// </summary>
	public float GetLineWrapWidth(float scalingFactor) {
		return Screen.width * 0.28f * scalingFactor;
	}
	
	/// <summary>
	/// Marks the transition and takes the hand slot and positions. It then moves the card to a spot
	/// above the deck camera at z -25 while scaling it up, and finally settles as enlarged and lays
	/// out the labels. go must exist when it starts.
	/// </summary>
	public IEnumerator MoveFromPileToEnlarged(int handIndex, Vector3 playableHandPosition, Vector3 unplayableHandPosition) {
		ChangingToCardState(enlargedCardState);
		AmountLabelVisible = false;
		HandIndex = handIndex;
		this.playableHandPosition = playableHandPosition;
		this.unplayableHandPosition = unplayableHandPosition;
		Moving = true;
		Visible = true;
		Vector3 startPosition = go.transform.position;
		Vector3 targetPosition = CardManager.deckCamera.transform.position;
		targetPosition.y += TuningParameters.CARD_SIZE.z*10f*0.4f; // Moves it up so the top part is visible from center.
		targetPosition.z = -25;
		
		float moveTime = 0;
		float moveSpeed = 9;
		Vector3 targetScale = startScale*TuningParameters.CARD_ENLARGE_SCALE;
		// moveTime is clamped to 1, so the last frame lands exactly on the target. At 60 fps each
		// frame adds 0.15, so the move takes 7 frames.
		while (moveTime < 1) {
			yield return null;
			moveTime = Mathf.Min(1, moveTime+Time.deltaTime*moveSpeed);
			go.transform.position = Vector3.Lerp(startPosition, targetPosition, moveTime);
			go.transform.localScale = Vector3.Lerp(startScale, targetScale, moveTime);
		}
		Moving = false;
		ChangeCardState(enlargedCardState);
		Update();
	}
	
	/// <summary>
	/// Positions and playability are set first so GetHandPosition aims correctly. The target is
	/// read again each frame, so a playability change mid-move redirects the card. If go is
	/// destroyed during the move, the loop still finishes and the card settles in hand.
	/// </summary>
	public IEnumerator MoveFromPileToHand(bool canBePlayed, float moveSpeed, int handIndex, Vector3 playablePosition, Vector3 unplayablePosition) {
		playableHandPosition = playablePosition;
		unplayableHandPosition = unplayablePosition;
		isPlayable = canBePlayed;
		ChangingToCardState(inHandCardState);
		Moving = true;
		HandIndex = handIndex;
		Visible = true;
		
		Vector3 startPosition = go.transform.position;
		
		float moveTime = 0;
		while (moveTime < 1) {
			yield return null;
			moveTime = Mathf.Min(1, moveTime+Time.deltaTime*moveSpeed);
			if (go != null) {
				go.transform.position = Vector3.Lerp(startPosition, GetHandPosition(), moveTime);
			}
		}
		Moving = false;
		ChangeCardState(inHandCardState);
	}
	
	/// <summary>
	/// Scales up and moves to the enlarged spot at speed 6, about 1/6 s. If another transition
	/// replaces the target meanwhile, it stops at once without settling and leaves the newer
	/// transition in charge. On completion it shows the labels, lays them out and settles.
	/// </summary>
	public IEnumerator EnlargeCard() {
		ChangingToCardState(enlargedCardState);
		AmountLabelVisible = false;
		
		Vector3 startPos = go.transform.position;
		Vector3 targetPos = CardManager.deckCamera.transform.position;
		targetPos.y += TuningParameters.CARD_SIZE.z*10f*0.4f; // Moves it up so the top part is visible from center.
		targetPos.z = -25;
		
		Vector3 targetScale = startScale*TuningParameters.CARD_ENLARGE_SCALE;
		// On a square aspect ratio the target is 70% of the normal enlarged size.
		if (Camera.main.aspect == 1.0f) {
			targetScale *= 0.7f;
		}
		
		float timer = 0;
		do {
			timer += Time.deltaTime*6;
			timer = Mathf.Clamp(timer, 0, 1);
			go.transform.localScale = Vector3.Lerp(startScale, targetScale, timer);
			go.transform.position = Vector3.Lerp(startPos, targetPos, timer);
			yield return null;
			// Checked after each yielded frame, so a transition started elsewhere during that
			// frame ends this animation before it writes again.
			if (changingCardState != enlargedCardState) {
				yield break;
			}
		} while (timer < 1 && changingCardState == enlargedCardState);
		
		ToggleLabels(false);
		Update();
		ChangeCardState(enlargedCardState);
	}
	
	/// <summary>
	/// Marks the card as being destroyed, hides the labels, and ramps the alpha of card and art
	/// from 1 down to 0 over 0.2 s. It then destroys the visuals and settles in the faded state.
	/// </summary>
	public IEnumerator FadeOutCard() {
		ChangingToCardState(fadedCardState);
		isBeingDestroyed = true;
		
		ToggleLabels(true);
		
		float timer = 0;
		float duration = 0.2f;
		do {
			timer = Mathf.Clamp01(timer + Time.deltaTime/duration);
			
			float alpha = Easing.Linear.easeOut(1.0f-timer);
			
			Color c = go.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			go.renderer.material.SetColor("_TintColor", c);
			c = picturePlane.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			picturePlane.renderer.material.SetColor("_TintColor", c);
			yield return null;
		} while (timer < 1);
		DestroyObjects();
		isBeingDestroyed = false;
		ChangeCardState(fadedCardState);
	}
	
	/// <summary>
	/// Waits for any running destroy animation, whose final DestroyObjects would otherwise remove
	/// the object built here. It then rebuilds the visuals at the enlarged spot with combat
	/// descriptions, already at enlarged scale, and ramps the alpha up over 0.2 s.
	/// </summary>
	public IEnumerator FadeInEnlarged() {
		while (isBeingDestroyed) {
			yield return null;
		}
		ChangingToCardState(enlargedCardState);
		
		Vector3 targetPos = CardManager.deckCamera.transform.position;
		targetPos.y += TuningParameters.CARD_SIZE.z*10f*0.4f; // Moves it up so the top part is visible from center.
		targetPos.z = -25;
		
		CreateGameObject(targetPos, true);
		
		go.transform.localScale = startScale*TuningParameters.CARD_ENLARGE_SCALE;
		
		// Labels stay hidden here; Update shows them once the card is settled as enlarged.
		ToggleLabels(true);
		Visible = true;
		
		float timer = 0;
		float duration = 0.2f;
		do {
			timer = Mathf.Clamp01(timer + Time.deltaTime/duration);
			
			float alpha = Easing.Linear.easeIn(timer);
			
			Color c = go.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			go.renderer.material.SetColor("_TintColor", c);
			c = picturePlane.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			picturePlane.renderer.material.SetColor("_TintColor", c);
			yield return null;
		} while (timer < 1);
		ChangeCardState(enlargedCardState);
	}
	
	public IEnumerator FadeInAtHandLocation() {
		while (isBeingDestroyed) {
			yield return null;
		}
		// Marks the target and waits one more frame before rebuilding the visuals at the hand
		// position.
		ChangingToCardState(inHandCardState);
		yield return null;
		CreateGameObject(GetHandPosition(), true);		
		ToggleLabels(true);
		Visible = true;
		
		float timer = 0;
		// Clickable already reflects the in-hand target at this point. An unclickable card fades
		// up to 0.25 in 0.05 s rather than to 1 in 0.2 s, so both cases rise at 5 alpha units per
		// second.
		float finalAlpha = (externalShownAsClickable && Clickable) ? 1.0f : 0.25f;
		float duration = 0.2f * finalAlpha;
		do {
			timer = Mathf.Clamp01(timer + Time.deltaTime/duration);
			
			float alpha = Easing.Linear.easeIn(timer*finalAlpha);
			
			Color c = go.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			go.renderer.material.SetColor("_TintColor", c);
			c = picturePlane.renderer.material.GetColor("_TintColor");
			c.a = alpha;
			picturePlane.renderer.material.SetColor("_TintColor", c);
			yield return null;
		} while (timer < 1);
		ChangeCardState(inHandCardState);
	}

	/**
	 * This updates the card position in regards to what it is playable
	 * It will return that it toggles true if it was false last time it was updated
	 */
	public bool ChangePlayableStatus(bool playable) {
		// Returns true whenever the value changes, in either direction. For example, going from
		// true to false returns true, while false to false returns false.
		bool retVal = !(	isPlayable == playable);
		isPlayable = playable;
		return retVal;
	}
	
	/// <summary>
	/// Changes the hand target and the tint rule only; nothing moves until a hand movement
	/// coroutine runs.
	/// </summary>
	public void TogglePlayableStatus() {
		isPlayable = !isPlayable;
	}
	
	public bool GetPassiveEnabledStatus() {
		return isPassiveEnabled;
	}
	
	/// <summary>
	/// Does not recolor; the new value takes effect at the next UpdateCardColor.
	/// </summary>
	public void ChangePassiveEnabledStatus(bool enabled) {
		isPassiveEnabled = enabled;
	}
	
	/// <summary>
	/// Slides a settled hand card to its current hand position at 100 units per second, so a card
	/// 50 units away takes 0.5 s. It does nothing during a transition or without go, and stops
	/// early if a transition starts, the object vanishes or the card leaves the settled in-hand
	/// state. It never changes state.
	/// </summary>
	public IEnumerator UpdateHandPosition() {
		if (go != null && !IsChangingState) {
			Vector3 startPosition = go.transform.position;
			float duration = (go.transform.position - GetHandPosition()).magnitude / 100f;
			// A card already at its target gives a duration of 0 and is skipped, which avoids
			// dividing by zero below.
			if (duration > 0) {
				float moveTime = 0;
				while (moveTime < 1 && (go != null && !IsChangingState && cardState == inHandCardState)) {
					moveTime = Mathf.Min(1, moveTime+Time.deltaTime/duration);
					if (go != null) {
						go.transform.position = Vector3.Lerp(startPosition, GetHandPosition(), moveTime);
					}
					yield return null;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns an enlarged card to its start scale at the hand position in about 1/9 s, hiding the
	/// labels first. It stops without settling if another transition takes over.
	/// </summary>
	public IEnumerator ShrinkCardToHand() {
		ChangingToCardState(inHandCardState);
		Moving = true;		
		ToggleLabels(true);
		
		Vector3 startPos = go.transform.position;
		
		Vector3 scale = go.transform.localScale;
		Vector3 targetScale = startScale;
		
		float timer = 0;
		do {
			timer += Time.deltaTime*9;
			timer = Mathf.Clamp01(timer);
			
			if (go != null) {
				go.transform.localScale = Vector3.Lerp(scale, targetScale, timer);
				go.transform.position = Vector3.Lerp(startPos, GetHandPosition(), timer);
			}
			yield return null;
			if (changingCardState != inHandCardState) {
				yield break;
			}
		} while (timer < 1);
		Moving = false;
		ChangeCardState(inHandCardState);
	}
	
	/// <summary>
	/// Moves the card toward the world point under the top centre of the screen, 10% of the screen
	/// height above the top edge, at z -40, while shrinking it to start scale. It then destroys the
	/// visuals and settles as removed.
	/// </summary>
	public IEnumerator ShrinkCardToRemoveIt() {
		ChangingToCardState(removedCardState);
		isBeingDestroyed = true;
		Moving = true;		
		ToggleLabels(true);
		
		Vector3 startPos = go.transform.position;
		Vector3 targetPos = CardManager.deckCamera.ScreenToWorldPoint(new Vector3(Screen.width/2.0f, Screen.height*1.1f, 0));
		targetPos.z = -40;
		float timer = 0;
		
		Vector3 scale = go.transform.localScale;
		Vector3 targetScale = startScale;
		
		do {
			timer += Time.deltaTime*9;
			timer = Mathf.Clamp(timer, 0, 1);
			
			if (go != null) {
				go.transform.localScale = Vector3.Lerp(scale, targetScale, timer);
				go.transform.position = Vector3.Lerp(startPos, targetPos, timer);
			}
			yield return null;
		} while (timer < 1);
		Moving = false;
		DestroyObjects();
		isBeingDestroyed = false;
		ChangeCardState(removedCardState);
	}
	
	/// <summary>
	/// Skips the animation and settles as removed. A pending target other than removed stays set.
	/// </summary>
	public void RemoveInstantly() {
		DestroyObjects();
		ChangeCardState(removedCardState);
	}
	
	/// <summary>
	/// Same pattern as ShrinkCardToRemoveIt, but aims at the screen's right edge, 10% of the screen
	/// height below the bottom, and settles in the discard pile.
	/// </summary>
	public IEnumerator ShrinkCardToDiscard() {
		ChangingToCardState(inDiscardPileCardState);
		isBeingDestroyed = true;
		Moving = true;	
		ToggleLabels(true);
		
		Vector3 startPos = go.transform.position;
		Vector3 targetPos = CardManager.deckCamera.ScreenToWorldPoint(new Vector3(Screen.width, -Screen.height*0.1f, 0));
		targetPos.z = -40;
		Vector3 scale = go.transform.localScale;
		Vector3 targetScale = startScale;
		float timer = 0;
		do {
			timer += Time.deltaTime*9;
			timer = Mathf.Clamp(timer, 0, 1);
			
			if (go != null) {
				go.transform.localScale = Vector3.Lerp(scale, targetScale, timer);
				go.transform.position = Vector3.Lerp(startPos, targetPos, timer);
			}
			yield return null;
		} while (timer < 1);
		Moving = false;
		DestroyObjects();
		isBeingDestroyed = false;
		ChangeCardState(inDiscardPileCardState);
	}
	
	/// <summary>
	/// Changes state only; visuals are not touched.
	/// </summary>
	public void PutIntoDiscardInstantly() {
		ChangeCardState(inDiscardPileCardState);
	}
	
	public void PutIntoCardPileInstantly() {
		ChangeCardState(inCardPileCardState);
	}
	
	/// <summary>
	/// Sets only the target, so Discarded stays false until the state is settled. IsChangingState
	/// becomes true, which stops UpdateHandPosition from moving this card.
	/// </summary>
	public void WillBeDiscarded() {
		ChangingToCardState(inDiscardPileCardState);
	}
	
	/// <summary>
	/// Settles directly with no animation, replacing whatever state the card had.
	/// </summary>
	public void OnCardInScrollView() {
		ChangeCardState(inCardScrollView);
	}
	
	public bool IsClicked() {
		if (Clickable && go != null) {
			Rect rect = CardRect();
			// Input.mousePosition has its origin at the bottom left; subtracting its y from
			// Screen.height converts it to the top-left origin that the card rectangle uses.
			return rect.Contains(new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y));
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Offsets the card centre by half its scale, projects the result with the deck camera, and
	/// flips y so it counts down from the top of the screen.
	/// </summary>
	public Vector2 UpperLeftScreenPos() {
		Vector3 bottomLeftCorner = new Vector3(go.transform.localScale.x/2f, -go.transform.localScale.z/2f, 0); // (This "rotates" half a card up and right) opposite is upper right corner.
		Vector3 loc = CardManager.deckCamera.WorldToScreenPoint(go.transform.position-bottomLeftCorner);
		return new Vector2(loc.x, Screen.height-loc.y);
	}
	
	public Vector2 BottomRightScreenPos() {
		Vector3 upperRightCorner = new Vector3(go.transform.localScale.x/2f, -go.transform.localScale.z/2f, 0);
		Vector3 loc = CardManager.deckCamera.WorldToScreenPoint(go.transform.position+upperRightCorner);
		return new Vector2(loc.x, Screen.height-loc.y);
	}
	
	/// <summary>
	/// The argument means hidden: true hides and false shows. The amount label is left alone
	/// because Update controls it.
	/// </summary>
	public void ToggleLabels(bool hidden) {
		if (nameLbl != null) {
			nameLbl.hidden = hidden;			
		}
		
		if (typeLbl != null) {
			typeLbl.hidden = hidden;			
		}
		
		if (descriptionLbl != null) {
			descriptionLbl.hidden = hidden;
		}
		
		if (descriptionLbl2 != null) {
			descriptionLbl2.hidden = hidden;
		}
	}
	
	/// <summary>
	/// For example, 3 gives "(x3)", while 1 or less hides the label and leaves its old text. The
	/// label must exist, so call this after CreateGameObject.
	/// </summary>
	public void UpdateAmountLabel(int amount) {
		if (amount > 1) {
			AmountLabelVisible = true;
			amountOfTypeLbl.text = "(x" + amount + ")";
		} else {
			AmountLabelVisible = false;
		}
	}
	
	public string SaveToString() {
		StringBuilder s = new StringBuilder();
		SaveToStringBuilder(s);
		return s.ToString();
	}
	
	/// <summary>
	/// Writes seven characters: the state index, type and hand index as two-character fields from
	/// SaveAndLoad.IntToFixedLengthString, then "1" or "0" for WasFreeCard.
	/// </summary>
	public void SaveToStringBuilder(StringBuilder s) {
		// A pending transition is saved as its target, and enlarged or faded cards are saved as in
		// hand, so a loaded card never resumes enlarged or mid-animation. For example, a card that
		// is fading out saves state 4.
		CardState state = (changingCardState==null)?cardState:changingCardState;
		if (state == enlargedCardState || state == fadedCardState) {
			state = inHandCardState;
		}
		int cs = System.Array.IndexOf(cardStates, state);
		s.Append(SaveAndLoad.IntToFixedLengthString(cs, 2));
		
		s.Append(SaveAndLoad.IntToFixedLengthString((int) CardType, 2));
		
		s.Append(SaveAndLoad.IntToFixedLengthString(HandIndex, 2));
		
		s.Append((WasFreeCard) ? "1" : "0");
	}
	
	/// <summary>
	/// Reads the same seven-character layout and ignores any extra characters. It returns null when
	/// the string is shorter than seven, when the state is not a number from 0 to 7, or when the
	/// type is not a number.
	/// </summary>
	public static Card LoadFromString(string s) {
		if (s.Length < 7) {
			return null;
		}
		string stateString = s.Substring(0,2);
		string typeString = s.Substring(2,2);
		string handIndexString = s.Substring(4,2);
		string wasFreeCardString = s.Substring(6,1);
		
		int i;
		CardState state;
		if (int.TryParse(stateString,out i)) {
			if (i >= 0 && i < cardStates.Length) {
				state = cardStates[i];
			} else {
				return null;
			}
		} else {
			return null;
		}
		
		Type type;
		if (int.TryParse(typeString,out i)) {
			type = (Type) i;
		} else {
			return null;
		}
		
		int handIndex;
		// A hand index that fails to parse becomes 0, because int.TryParse sets its output to 0 on
		// failure.
		int.TryParse(handIndexString,out handIndex);
		
		bool wasFreeCard = (wasFreeCardString == "1");
		
		// The card comes from CardManager.GetNewCard for the type, then its state, type, hand slot
		// and free flag are overwritten. No scene object is created here.
		Card retVal = CardManager.GetNewCard(type);
		retVal.cardState = state;
		retVal.CardType = type;
		retVal.handIndexValue = handIndex;
		
		retVal.WasFreeCard = wasFreeCard;
		return retVal;
	}
	
	/// <summary>
	/// Returns to the initial state with no hand slot, no pending transition and no amount label.
	/// Visuals, playability, clickable flags and texts are untouched.
	/// </summary>
	public void Reset() {
		changingCardState = null;
		cardState = initialCardState;
		handIndexValue = -1;
		visibleValue = false;
		AmountLabelVisible = false;
		
		Moving = false;
	}
	
	#region Debugging
	public override string ToString() {
		return 
			   string.Format ("[Card: Visible={0}, Enlarged={1}, Clickable={2}, InHand={3}, Selected={4}, Discarded={5}, AmountLabelVisible={6}, Moving={7}, CardType={8}, HandIndex={9}, Name={10}, Description={11}, CardCategory={12}, CardState={13}]",
				 Visible,		
				 Enlarged,		
				 Clickable,		
				 InHand,		
				 Selected,		
				 Discarded,		
				 AmountLabelVisible,		
				 Moving,		
				 CardType,	
				 HandIndex,	
				 Name,	
				 Description,
				 CardCategory,	
				 cardState);	
	}
	#endregion
	
	/// <summary>
	/// Returns true and recolors only when the flag actually changes; repeated calls with the same
	/// value do nothing.
	/// </summary>
	public bool UpdateCombatShowAsClickable(bool clickable) {
		bool ret = (externalCombatShownAsClickable != clickable);
		if (ret) {
			externalCombatShownAsClickable = clickable;
			UpdateCardColor();
		}
		
		return ret;
	}
	public bool UpdateShowAsClickable(bool clickable) {
		bool ret = (externalShownAsClickable != clickable);
		if (ret) {
			externalShownAsClickable = clickable;
			UpdateCardColor();
		}
		
		return ret;
	}
	
	/// <summary>
	/// Screen rectangle in top-left-origin pixels, built from the two projected corners, with width
	/// and height taken from their difference.
	/// </summary>
	private Rect CardRect() {
		Vector2 ul = UpperLeftScreenPos();
		Vector2 br = BottomRightScreenPos();
		
		float width = br.x-ul.x;
		float height = br.y-ul.y;
		
		if (Enlarged) {
			return new Rect(ul.x,ul.y,width,height);
		}
		return new Rect(ul.x,ul.y,width,height);
	}
	
	private Vector3 GetHandPosition() {
		return (isPlayable)?playableHandPosition:unplayableHandPosition;
	}
	
	/// <summary>
	/// Starts a transition by recording the target and recoloring at once, which is why Clickable
	/// and the tint change before any movement.
	/// </summary>
	private void ChangingToCardState(CardState changingCardState) {
		this.changingCardState = changingCardState;
		UpdateCardColor();
	}
	
	private void ChangeCardState(CardState newCardState) {
		// Clears the target only when it equals the state being settled, so a newer transition
		// started during the animation survives.
		if (changingCardState == newCardState) {
			changingCardState = null;
		}
		// When leaving the in-hand state, card and art are first reset to plain grey at full
		// alpha, before the new state's tint is applied.
		if (cardState == inHandCardState && go != null) {
			Color tintColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			go.renderer.material.SetColor("_TintColor", tintColor);
			picturePlane.renderer.material.SetColor("_TintColor", tintColor);
		}
		cardState = newCardState;
		UpdateCardColor();
	}
	
	/// <summary>
	/// Applies the first matching rule. Tutorial-disabled dims to alpha 0.25. Otherwise a flashing
	/// passive card that is in hand or enlarged pulses in brightness. Otherwise a card blocked from
	/// outside, or not clickable while not enlarged, dims to 0.25. Otherwise a settled, playable
	/// hand card pulses its alpha. If no rule matches, the card stays grey 0.5 at full alpha. Card
	/// and art always get the same tint.
	/// </summary>
	private void UpdateCardColor() {
		if (go != null) {
			Color tintColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			if (TutorialDisabled) {
				tintColor.a = 0.25f;
			} else if (CardManager.Instance().PassiveCardsFlash && HasPassiveEffect && isPassiveEnabled && (cardState == inHandCardState || cardState == Card.enlargedCardState)
				&& (changingCardState == null || changingCardState == inHandCardState || changingCardState == Card.enlargedCardState)) {
				// The value depends on Time.time, so the pulse only animates while this method is
				// called repeatedly.
				float ale = 0.4f + 0.2f*Easing.Sinusoidal.easeInOut(Time.time*2);
				tintColor.r = ale;
				tintColor.g = ale;
				tintColor.b = ale;
			} else if (!externalShownAsClickable || (!Enlarged && (!externalCombatShownAsClickable || !ShowAsClickable))) {
				tintColor.a = 0.25f;
			} else if (cardState == inHandCardState && changingCardState == null && isPlayable) {
				tintColor.a = 0.3f + 0.3f*Easing.Sinusoidal.easeInOut(Time.time*2);
			}
			go.renderer.material.SetColor("_TintColor", tintColor);
			picturePlane.renderer.material.SetColor("_TintColor", tintColor);
		}
	}
}
