/*
 * Keeps the player's whole card collection and runs the card UI around it: the combat hand with
 * its play, redraw, select and back buttons, the deck and random-card scroll views, and the
 * emperor picker. One shared instance, made by Instance(), owns an orthographic deck camera and
 * loads the saved deck when it is created. In combat, InitDeck builds the buttons and hand slots
 * and then draws. After that, Update handles clicks each frame, and the discard, remove and draw
 * coroutines move cards between the deck pile, the four hand slots and the discard pile. Hand
 * slots are tracked in cardsInHand and owed draws in cardsStillToDraw. Static per-type data comes
 * from the ICardTypeData table indexed by Card.Type, and most deck changes are written back
 * through Profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class CardManager
{
    /// <summary>
    /// Starts every coroutine this class runs and does the button and label fades; set once, from
    /// the Master component found when the instance is created.
    /// </summary>
    private Master master;

    /// <summary>
    /// Set by the play button to the card that was enlarged when play was pressed; this class only
    /// writes it.
    /// </summary>
    public Card cardAction;

    #region static stuff
    /// <summary>
    /// Horizontal offsets for the paired play and redraw buttons. Both stay 0 until the first
    /// Instance() call sets them to 0.2 and 0.04.
    /// </summary>
    public static float BUTTON_MIDDLE_OFFSET = 0;
    public static float BUTTON_EXTRA_OFFSET_TO_LEFT = 0;
	/// <summary>
	/// Becomes "HD" whenever Instance() is called on a screen at least 768 pixels wide; nothing
	/// here sets it back to "SD".
	/// </summary>
	public static string Prefix = "SD";

	/// <summary>
	/// Shared orthographic camera created by the constructor; InitDeck and the scroll openers
	/// switch it on.
	/// </summary>
	public static Camera deckCamera;
    #endregion

    #region what's in data file previously
    /// <summary>
    /// One stateless instance per card type; their properties return constants or build a
    /// description string on each read.
    /// </summary>
    private static CardTypeInspire cardTypeInspire = new CardTypeInspire();
    private static CardTypeBounty cardTypeBounty = new CardTypeBounty();
    private static CardTypeDoubleAction cardTypeDoubleAction = new CardTypeDoubleAction();
    private static CardTypeImprovisation cardTypeImprovisation = new CardTypeImprovisation();
    private static CardTypeMountedMove cardTypeMountedMove= new CardTypeMountedMove();
    private static CardTypeSoldierBackUp cardTypeSoldierBackUp = new CardTypeSoldierBackUp();
    private static CardTypeAllRetreat cardTypeAllRetreat = new CardTypeAllRetreat();
    private static CardTypeShift cardTypeShift = new CardTypeShift();
    private static CardTypeArchersRetreat cardTypeArchersRetreat = new CardTypeArchersRetreat();
    private static CardTypeTactics cardTypeTactics = new CardTypeTactics();
    private static CardTypeProtection cardTypeProtection = new CardTypeProtection();
    private static CardTypeParalyze cardTypeParalyze = new CardTypeParalyze();
    private static CardTypeZap cardTypeZap = new CardTypeZap();
    private static CardTypeTrash cardTypeTrash = new CardTypeTrash();
    private static CardTypeResurrect cardTypeResurrect = new CardTypeResurrect();
    private static CardTypeMeteor cardTypeMeteor = new CardTypeMeteor();
    private static CardTypeGrit cardTypeGrit = new CardTypeGrit();
    private static CardTypeValor cardTypeValor = new CardTypeValor();
    private static CardTypeStrife cardTypeStrife = new CardTypeStrife();
    private static CardTypeMoveAny cardTypeMoveAny = new CardTypeMoveAny();
    private static CardTypeSavageBlows cardTypeSavageBlows = new CardTypeSavageBlows();
    private static CardTypeCopy cardTypeCopy = new CardTypeCopy();
    private static CardTypeSwapPlaces cardTypeSwapPlaces = new CardTypeSwapPlaces();


    /// <summary>
    /// Lookup table read by position. Each entry must sit at the index equal to its Card.Type
    /// integer value, because GetCardTypeData casts the type to int and indexes here. A new type
    /// needs its data inserted at the matching position, and GetCardTypesOfCategory also loops over
    /// exactly 23 types.
    /// </summary>
    private static ICardTypeData[] CardTypeDatas = new ICardTypeData[]
    {
        cardTypeInspire,
        cardTypeBounty,
        cardTypeDoubleAction,
        cardTypeImprovisation,
        cardTypeMountedMove,
        cardTypeSoldierBackUp,
        cardTypeAllRetreat,
        cardTypeShift,
        cardTypeArchersRetreat,
        cardTypeTactics,
        cardTypeProtection,
        cardTypeParalyze,
        cardTypeZap,
        cardTypeTrash,
        cardTypeResurrect,
        cardTypeMeteor,
        cardTypeGrit,
        cardTypeValor,
        cardTypeStrife,
        cardTypeMoveAny,
        cardTypeSavageBlows,
        cardTypeCopy,
        cardTypeSwapPlaces
    };

    /// <summary>
    /// Returns the data for a type, or null when its integer value is at or past the end of the
    /// table. Negative values are not checked and would throw on the array access.
    /// </summary>
    public static ICardTypeData GetCardTypeData(Card.Type type)
    {
        var index = (int)type;
        if (index < CardTypeDatas.Length)
        {
            return CardTypeDatas[index];
        }

        return null;
    }

    /// <summary>
    /// This getter and the three below dereference the lookup without a null check, so a type with
    /// no table entry throws a NullReferenceException.
    /// </summary>
    public static Card.Category GetCardCategory(Card.Type type)
    {
        return GetCardTypeData(type).Category;
    }

    /// <summary>
    /// Base cost from the table, where a negative value means the card grants command. Update and
    /// DrawFreeEnlargedCard read CombatState.GetEffectiveCardActionsCost instead of this base
    /// value.
    /// </summary>
    public static int GetCardTypeActionCost(Card.Type type)
    {
        return GetCardTypeData(type).ActionCost;
    }

    public static int GetCardTypeRedrawsAwarded(Card.Type type)
    {
        return GetCardTypeData(type).RedrawsAwarded;
    }

    public static bool GetCardTypeHasPassiveEffect(Card.Type type)
    {
        return GetCardTypeData(type).HasPassiveEffect;
    }
    #endregion

    #region boolean flags and action
    /// <summary>
    /// Set by the redraw button; nothing in this class clears it.
    /// </summary>
    public bool aCardWasDiscarded;

    /// <summary>
    /// True while InitDeck runs, from its start until the hand is drawn and everything is saved.
    /// </summary>
    public bool initializingDeck;

    /// <summary>
    /// True if any card reports that it will be enlarged. SetSelectCardsMode checks it to decide
    /// whether the select button should appear at once.
    /// </summary>
    public bool CardEnlarged
    {
        get
        {
            foreach (Card card in cards)
            {
                if (card.WillBeEnlarged)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Set true by InitDeck once the deck camera is active.
    /// </summary>
    public bool Enabled { get; set; }

    public bool PassiveCardsFlash { get; set; }
    #endregion

    #region Mode
    /// <summary>
    /// Which screen the manager is driving. Update uses it to choose which scroll view to tick and
    /// whether to run combat input.
    /// </summary>
    public enum Mode
    {
        Deck_Window,
        Combat_Deck,
        SELECT_SPOILS,
        SHAMAN_HUT,
        AFTER_UPGRADE,
        EMPEROR_SELECTION,
        EMPEROR_DECKVIEW,
        NONE,
        Initial
    }
    /// <summary>
    /// Initial also serves as the idle state: closing any scroll or calling CleanDeck sets it back.
    /// </summary>
    public Mode mode = Mode.Initial;
    #endregion

    /// <summary>
    /// Type of the card nearest the scroll centre, kept current by the scroll view callbacks. The
    /// select button reads it to know what was chosen, and every scroll opener resets it to
    /// Initial.
    /// </summary>
    public Card.Type activeCardTypeInScroll = Card.Type.Initial;

    /// <summary>
    /// Storage for the single instance handed out by Instance().
    /// </summary>
    private static CardManager cardManager = null;

    /// <summary>
    /// Every card the player owns, in any pile or in the hand.
    /// </summary>
    private List<Card> cardCollection = new List<Card>();

    /// <summary>
    /// InitDeck's shuffle and OpenCardScroll's sort assign a new reordered list here, so a
    /// reference to the old list stops seeing changes.
    /// </summary>
    public List<Card> cards
    {
        get { return cardCollection; }
        set { cardCollection = value; }
    }

    // reused variables 
    private Vector3 oldMousePosition = new Vector3();
    /// <summary>
    /// Half of largeCardScrollScale, recomputed whenever a scroll opens.
    /// </summary>
    private Vector3 smallCardScrollScale;

    #region buttons
    //Buttons
    private UIButton playBtn;
    /// <summary>
    /// Back button under the enlarged card; Update moves it to line up with that card's slot.
    /// </summary>
    private UIButton backBtn;

    private UIButton discardBtn;

    // for spells that select cards
    private UIButton selectBtn;
    /// <summary>
    /// Shown only while cards are being picked for a spell. The Done button ends the pick early by
    /// zeroing selectCardsCount.
    /// </summary>
    private UIHelp.UIFadeButton selectCardsBtn;
    private UIHelp.UIFadeButton selectCardsDoneBtn;
    private UIButton selectNoneBtn;

    /// <summary>
    /// Built by OpenEmperorScroll and destroyed by CloseEmperorScroll, except the deck-view back
    /// button, which has to outlive the emperor screen so it can reopen it.
    /// </summary>
    private UIButton viewEmperorDeckBtn;
    private UIButton selectEmperorBtn;

    private UIButton selectEmperorBackBtn;
    private UIButton viewEmperorDeckBackBtn;
    #endregion

    #region sprites
    /// <summary>
    /// Banner for the random-card scroll, created in OpenRandomCardScroll and destroyed in
    /// CloseRandomCardScroll.
    /// </summary>
    private UISprite nameBanner;
    private UISprite cardIcon_Action;
    private UISprite cardIcon_Redraw;
    private UISprite cardIcon_PositiveRedraw;

    /// <summary>
    /// Emperor screen panel; the labels and the three emperor buttons are parented to it, so they
    /// follow its position.
    /// </summary>
    private UISprite emperorDescriptionPanel;
    private UISprite emperorHeadlineBanner;
    private UISprite emperorNameBanner;
    #endregion
    #region text instances

    //Selected Card Text
    private UITextInstance cardCountLbl;
    private UITextInstance smallHeader;

    /// <summary>
    /// Each label is parented to its icon, and each icon to the play or redraw button, so moving a
    /// button carries its icon and number along.
    /// </summary>
    private UITextInstance actionLbl;
    private UITextInstance redrawLbl;
    private UITextInstance positiveRedrawLbl;

    private UITextInstance emperorDescriptionLbl;
    private UITextInstance emperorHeadlineLbl;
    private UITextInstance emperorNameLbl;
    private UITextInstance emperorLevelLbl;
    #endregion

    /// <summary>
    /// Combat context set by InitDeck. The draw and button code ask it whether a card can be played
    /// and what it costs, so those paths need InitDeck to have run first.
    /// </summary>
    private CombatState combatState;

    /// <summary>
    /// Held true for 0.05 seconds after each removal or discard, so CardsAreMoving reports a
    /// transition even before the next card starts moving.
    /// </summary>
    private bool cardsMoving;

    /// <summary>
    /// Hand slot of the enlarged card, or -1. It is set on a click and cleared by the back button,
    /// by removal and by discard.
    /// </summary>
    public int EnlargedCardHand = -1;

    /// <summary>
    /// Slot cache for the four hand positions. A slot can still point at a card that has left the
    /// hand; GetCardInHand filters out such stale entries, so read slots through it.
    /// </summary>
    private Card[] cardsInHand = new Card[4];

    /// <summary>
    /// World positions of the four hand slots. InitDeck fills them once the camera is active; they
    /// are all zero before that.
    /// </summary>
    public Vector3[] handLocations = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };

    /// <summary>
    /// Vertical lift of 6.5% of the scaled card height, since cardHeight elsewhere is CARD_SIZE.z *
    /// 10. Moves into the hand receive both the lifted and the base slot position.
    /// </summary>
    private Vector3 playableHandOffset = new Vector3(0, TuningParameters.CARD_SIZE.z * 10 * 0.065f, 0);

    /// <summary>
    /// State of a card-picking request from SetSelectCardsMode: the target count, the caller's list
    /// that picked cards go into, the builder for the Done text, and whether picked cards shrink
    /// away.
    /// </summary>
    private int selectCardsCount = 0;
    private List<Card> selectedCards;
    private Func<int, string> selectLessCardsText;
    private bool selectedCardsAreRemoved;

    /// <summary>
    /// Draws still owed to the hand. It is saved and restored with the deck, so an interrupted draw
    /// continues after loading.
    /// </summary>
    private int cardsStillToDraw;

    /// <summary>
    /// Candidates offered by the random-card scroll, written through Profile whenever they change.
    /// </summary>
    public List<Card> spoilsCards = new List<Card>();
    /// <summary>
    /// Choice from the random-card scroll, where Initial means none. doneChosingACard turns true
    /// once the player decides.
    /// </summary>
    public Card.Type selectedRandomCard = Card.Type.Initial;
    public bool doneChosingACard = true;
    /// <summary>
    /// Select button width at creation; the button is resized to 1, 1.7 or 2 times this as its text
    /// changes length.
    /// </summary>
    private float selectBtnOriginalWidth;

    /// <summary>
    /// Scroll card scale, recomputed by each scroll opener and reduced on square screens.
    /// </summary>
    private Vector3 largeCardScrollScale = Vector3.zero;
    private ScrollView<Emperor> emperorScrollView;
    private ScrollView<Card> cardScrollView;

    private bool selectCardsMode;
    /// <summary>
    /// uiUpdateAllowed is true on every 5th frame at High quality and every 10th frame otherwise;
    /// it is passed to Card.Update to throttle label work.
    /// </summary>
    private bool uiUpdateAllowed;

    /// <summary>
    /// One card per distinct type. In the deck scroll, only these cards are given game objects.
    /// </summary>
    public List<Card> differentScrollCards;

    /// <summary>
    /// Decides whether an enlarged card may be picked; the select button fades out for cards that
    /// fail it.
    /// </summary>
    Predicate<Card> selectCardCondition;

    /// <summary>
    /// Spacing between cards in the scroll views. The square-aspect branches overwrite it, and the
    /// new value stays for later scrolls.
    /// </summary>
    public float cardsXOffset = TuningParameters.CARD_SIZE.x * 1.15f * 21;

    // ease
    List<List<Card>> movingCardsInstances = new List<List<Card>>();

    /// <summary>
    /// Lazy cache of card types grouped by integer category value, built on first use by
    /// GetCardTypesOfCategory.
    /// </summary>
    List<Card.Type>[] cardTypePerCategory;

    /// <summary>
    /// Running offsets changed by MoveCardUpAndDestroy. Each trash adds a full cardsXOffset to one
    /// side, and its tween takes the same total off the other side.
    /// </summary>
    float cardsOnLeftOffset;
    float cardsOnRightOffset;

    /// <summary>
    /// Private, so the instance can only come from Instance(). Sets up the deck camera and then
    /// loads cards from the save or from the emperor's starting deck.
    /// </summary>
    private CardManager(Master master)
    {
        this.master = master;

        var camManagerObject = new GameObject("DeckCamera");
        deckCamera = camManagerObject.AddComponent<Camera>();
        deckCamera.orthographic = true;
        // Renders only objects on the Card layer. Clearing just the depth buffer draws the cards
        // over whatever was rendered before.
        deckCamera.cullingMask = 1 << LayerMask.NameToLayer("Card");
        deckCamera.clearFlags = CameraClearFlags.Depth;
        // DrawCard and DrawFreeEnlargedCard compute their spawn x relative to this camera x.
        deckCamera.transform.position = new Vector3(2000, 0, -100);

        // An orthographic size of half the screen height makes one world unit equal one screen
        // pixel.
        deckCamera.orthographicSize = (Screen.height) / 2f;
        deckCamera.gameObject.SetActive(false);

        LoadCards();
    }

    /// <summary>
    /// Returns the single shared manager, creating it on the first call. A GameObject named Master
    /// with a Master component must exist at that point, because it is looked up by name.
    /// </summary>
    public static CardManager Instance()
    {
        // Checked on every call, not only the first, so the prefix follows the screen width at the
        // latest call.
        if (Screen.width >= 768)
        {
            Prefix = "HD";
        }
        if (cardManager == null)
        {
            BUTTON_EXTRA_OFFSET_TO_LEFT = 0.04f;
            BUTTON_MIDDLE_OFFSET = 0.2f;

            cardManager = new CardManager(GameObject.Find("Master").GetComponent<Master>());
        }
        return cardManager;
    }

    /// <summary>
    /// Counts occupied slots through GetCardInHand, so cards that have left the hand but are still
    /// cached are not counted.
    /// </summary>
    public int CardsInHand()
    {
        int found = 0;
        for (int i = 0; i < 4; i++)
        {
            if (GetCardInHand(i) != null)
            {
                ++found;
            }
        }

        return found;
    }

    /// <summary>
    /// Predicts the hand size after pending draws: matching hand cards plus cardsStillToDraw,
    /// capped by the cards left in the deck and discard piles. A null condition counts every hand
    /// card. Drawn cards are counted whatever the condition. Example: 2 matching in hand, 3 draws
    /// pending, 1 in the deck and 0 discarded gives 2 + min(3, 1) = 3.
    /// </summary>
    public int FutureCardsInHand(Predicate<Card> condition)
    {
        int found = 0;

        for (int i = 0; i < 4; i++)
        {
            var card = GetCardInHand(i);
            if (card != null)
            {
                if(condition == null || condition(card))
                {
                    ++found;
                }
            }
        }

        // Discards are included in the cap because GetCardToDraw returns them to the pile when the
        // deck runs out.
        return found + Mathf.Min(cardsStillToDraw, CardsInDeck() + CardsInDiscard());
    }

    public int CardsInDeck()
    {
        int found = 0;
        foreach (Card card in cards)
        {
            if (card.InDeckPile)
            {
                ++found;
            }
        }

        return found;
    }

    /// <summary>
    /// Unlike the overload above, this one needs a non-null condition.
    /// </summary>
    public int CardsInDeck(Predicate<Card> condition)
    {
        return cards.Count(c => c.InDeckPile && condition(c));
    }

    public int CardsInDiscard()
    {
        int found = 0;
        foreach (Card card in cards)
        {
            if (card.Discarded)
            {
                ++found;
            }
        }

        return found;
    }

    /// <summary>
    /// Per-frame entry point. It ticks the scroll view that matches the mode and sets the UI
    /// throttle flag. In combat it also handles card clicks and refills an empty deck from the
    /// discard pile.
    /// </summary>
    public void Update()
    {
        if (mode == Mode.SELECT_SPOILS || mode == Mode.SHAMAN_HUT || mode == Mode.AFTER_UPGRADE)
        {
            if (cardScrollView != null)
            {
                cardScrollView.Update();
            }
        }

        if (mode == Mode.Deck_Window && cardScrollView != null)
        {
            cardScrollView.Update();
        }

        if(mode == Mode.EMPEROR_SELECTION && emperorScrollView != null)
        {
            emperorScrollView.Update();
        }

        if(mode == Mode.EMPEROR_DECKVIEW && cardScrollView != null)
        {
            cardScrollView.Update();
        }

        uiUpdateAllowed = false;
        if (Quality.LEVEL == Quality.QualityType.High && Time.frameCount % 5 == 0)
        {
            uiUpdateAllowed = true;
        }
        else if (Quality.LEVEL != Quality.QualityType.High && Time.frameCount % 10 == 0)
        {
            uiUpdateAllowed = true;
        }

        if (mode == Mode.Combat_Deck)
        {
            // Only the first card that reports a click in a frame is handled, so overlapping cards
            // cannot both enlarge.
            bool foundClickedCard = false;
            var cardActionsAreAvailable = CombatState.CanClickCards();

            for (int i = 0; i < cards.Count; i++)
            {
                var card = cards[i];
                // Every card is told each frame whether card actions are currently possible,
                // before its own update runs.
                card.UpdateCombatShowAsClickable(cardActionsAreAvailable);

                card.Update(uiUpdateAllowed);

                // Needs the left button released this frame, clickable cards, a card reporting the
                // click, and no tutorial lock on that card.
                if (Input.GetMouseButtonUp(0) && CombatState.CanClickCards() && card.IsClicked() && !card.TutorialDisabled && !foundClickedCard)
                {
                    foundClickedCard = true;
                    // Before the clicked card enlarges, any card already enlarged or on its way
                    // there shrinks back to the hand. Only the fully enlarged one fades the action
                    // buttons out.
                    for (int j = 0; j < cards.Count; j++)
                    {
                        if (cards[j].Enlarged)
                        {
                            master.StartCoroutine(cards[j].ShrinkCardToHand());
                            DisableActionBtns();
                        }
                        else if (cards[j].WillBeEnlarged)
                        {
                            master.StartCoroutine(cards[j].ShrinkCardToHand());
                        }
                    }

                    // Recorded before the layout below, which places the back button from this
                    // slot.
                    EnlargedCardHand = card.HandIndex;
                    master.StartCoroutine(card.EnlargeCard());

                    // Cost is shown negated: a cost of 1 reads "-1", while a cost of -1 reads "+1"
                    // with the green icon for cards that grant command.
                    int cost = combatState.GetEffectiveCardActionsCost(card.CardType, true);
                    actionLbl.text = (-cost).ToString();
                    if (cost < 0)
                    {
                        actionLbl.text = "+" + actionLbl.text;
                        cardIcon_Action.setSpriteImage("Card_Action_G.png");
                    }
                    else
                    {
                        cardIcon_Action.setSpriteImage("Card_Action.png");
                    }

                    EnableActionButtons();

                    // While cards are being picked, the select button replaces play and redraw. It
                    // fades in only if the card passes the pick condition.
                    if(SelectCardsModeActive())
                    {
                        selectCardsBtn.Fade(selectCardCondition(card));

                        this.playBtn.hidden = true;
                        this.playBtn.text.hidden = true;
                        this.cardIcon_Action.hidden = true;
                        this.actionLbl.hidden = true;
                        this.discardBtn.hidden = true;
                        this.discardBtn.text.hidden = true;
                        this.cardIcon_PositiveRedraw.hidden = true;
                        this.positiveRedrawLbl.hidden = true;
                        this.redrawLbl.hidden = true;
                        this.cardIcon_Redraw.hidden = true;
                    }
                    else
                    {
                        // In normal play, the buttons shown depend on whether this card can be
                        // played and whether any redraws remain.
                        var canPlayCard = combatState.CanPlayCardType(card.CardType, true, false);
                        var canDiscard = CombatState.remainingPlayerDiscardActions > 0;

                        // With both buttons visible, play sits left of centre and redraw right of
                        // it; a lone button is centred at 0. With the offsets 0.2 and 0.04, play
                        // sits at -0.24 and redraw at 0.16.
                        if (canPlayCard)
                        {
                            playBtn.positionFromBottom(0.14f, canDiscard ? (-BUTTON_MIDDLE_OFFSET-BUTTON_EXTRA_OFFSET_TO_LEFT) : 0);
                        }

                        if (canDiscard)
                        {
                            discardBtn.positionFromBottom(0.14f, canPlayCard ? (BUTTON_MIDDLE_OFFSET-BUTTON_EXTRA_OFFSET_TO_LEFT) : 0);
                        }

                        // For an unplayable card, play and its icons are hidden, leaving only the
                        // redraw controls if discards remain.
                        if (!canPlayCard)
                        {
                            this.playBtn.hidden = true;
                            this.playBtn.text.hidden = true;
                            this.cardIcon_Action.hidden = true;
                            this.actionLbl.hidden = true;

                            this.cardIcon_PositiveRedraw.hidden = true;
                            this.positiveRedrawLbl.hidden = true;

                            if (canDiscard)
                            {
                                // The redraw label is repositioned before it shows, since its
                                // button may just have moved to the centre.
                                redrawLbl.refreshPosition();
                                this.redrawLbl.hidden = false;
                                this.cardIcon_Redraw.hidden = false;
                            }
                        }
                        else
                        {
                            playBtn.hidden = false;
                            playBtn.text.hidden = false;
                            cardIcon_Action.hidden = false;
                            actionLbl.hidden = false;

                            // When the card awards redraws, the action icon moves left to make
                            // room. The green redraw icon takes the centre if the card costs
                            // nothing and sits to the right otherwise.
                            var redrawsAwarded = combatState.GetEffectiveCardRedrawsAwarded(card.CardType, true);
                            if (redrawsAwarded > 0)
                            {
                                this.cardIcon_PositiveRedraw.hidden = false;
                                this.positiveRedrawLbl.hidden = false;

                                // Just kinda looks best this way - like this
                                cardIcon_Action.positionFromRight(-0.22f, -0.097f);
                                if (combatState.GetEffectiveCardActionsCost(card.CardType, true) == 0)
                                {
                                    // Just kinda looks best this way - like this - without redraw
                                    this.cardIcon_PositiveRedraw.positionFromRight(-0.0325f, -0.12f);
                                }
                                else
                                {
                                    // like this - with redraw
                                    this.cardIcon_PositiveRedraw.positionFromRight(0.300f, -0.12f);
                                }
                            }
                            else
                            {
                                this.cardIcon_PositiveRedraw.hidden = true;
                                this.positiveRedrawLbl.hidden = true;
                                this.cardIcon_Action.positionFromRight(-0.01f, -0.097f); // So the act symbol is centered
                            }

                            if (canDiscard)
                            {
                                cardIcon_Redraw.hidden = false;
                                redrawLbl.hidden = false;
                            }
                            else
                            {
                                // With no redraw button beside it, the action label re-reads its
                                // anchor so it follows the play button's new position.
                                actionLbl.refreshAnchorInformation();
                                actionLbl.refreshPosition();
                            }

                            // A card with zero cost shows no action icon or number.
                            cardIcon_Action.hidden = cost == 0;
                            actionLbl.hidden = cardIcon_Action.hidden;

                            // Redraws awarded always show with a plus sign; the label stays hidden
                            // when the card awards none.
                            positiveRedrawLbl.text = "+" + combatState.GetEffectiveCardRedrawsAwarded(card.CardType, true);

                            // Every label re-reads its anchor and position because the icons may
                            // have moved above.
                            redrawLbl.refreshAnchorInformation();
                            redrawLbl.refreshPosition();
                            actionLbl.refreshAnchorInformation();
                            actionLbl.refreshPosition();
                            positiveRedrawLbl.refreshAnchorInformation();
                            positiveRedrawLbl.refreshPosition();
                        }

                        //disable play button if you don't have any more actions...
                        if ((CombatState.remainingPlayerActions - cost) < 0)
                        {
                            // Reached when the remaining command minus the cost would go negative.
                            // With 0 command, a cost of 1 hides play, while a cost of -1 leaves it
                            // visible.
                            this.playBtn.hidden = true;
                            this.playBtn.text.hidden = true;
                            this.cardIcon_Action.hidden = true;
                            this.actionLbl.hidden = true;
                        }
                    }

                    // With no redraws left, the redraw controls are hidden in both the pick and
                    // the normal branch.
                    if (CombatState.remainingPlayerDiscardActions == 0)
                    {
                        this.discardBtn.hidden = true;
                        this.discardBtn.text.hidden = true;
                        this.cardIcon_Redraw.hidden = true;
                        this.redrawLbl.hidden = true;
                    }

                    // Resets the text, since the button is shared with other flows that might
                    // change it.
                    discardBtn.text.text = "Redraw";

                    // The back button x follows the enlarged card's slot: 0.11, 0.316 and 0.525
                    // for slots 0 to 2, and 0.73 for slot 3 or any other value.
                    var backPosition = 0.25f;
                    if (EnlargedCardHand == 0)
                    {
                        backPosition = 0.11f;
                    }
                    else if (EnlargedCardHand == 1)
                    {
                        backPosition = 0.316f;
                    }
                    else if (EnlargedCardHand == 2)
                    {
                        backPosition = 0.525f;
                    }
                    else
                    {
                        backPosition = 0.73f;
                    }

                    backBtn.positionFromBottomLeft(0.014f, backPosition);
                }
            }

            // Runs every combat frame: as soon as the deck pile is empty, all discarded cards go
            // back into it.
            ShiftDiscardToDeck();
        }
    }

    /// <summary>
    /// Sets up combat. It restores or resets the draw count, shuffles a new game's deck, builds the
    /// hand buttons, turns the camera on, waits a second, computes the four slot positions, then
    /// draws four new cards or the saved hand and saves everything. It must run as a coroutine
    /// before Update, the draw methods or DisableActionBtns are used, because they rely on the
    /// combatState and buttons set here.
    /// </summary>
    public IEnumerator InitDeck(CombatState combatState, bool fromSavedGame)
    {
        // A saved game resumes its pending draw count; a new one owes a full hand of four.
        cardsStillToDraw = fromSavedGame ? Profile.LoadCardsToDraw() : 4;

        initializingDeck = true;
        yield return new WaitForSeconds(.01f);

        if (!fromSavedGame)
        {
            var rnd = new System.Random();
            // Ordering by a fresh random key per card shuffles the list. A saved game keeps its
            // loaded order.
            cards = cards.OrderBy(item => rnd.Next()).ToList();
        }

        mode = Mode.Combat_Deck;
        this.combatState = combatState;

        playBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
        playBtn.addText(Master.FONT2, "Play", 0.7f * Master.uiScale, Color.white);
        playBtn.setSize(playBtn.width * Master.uiScale, playBtn.height * Master.uiScale2);
        playBtn.positionFromBottom(0.14f, -BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
        playBtn.hidden = true;
        playBtn.text.hidden = true;

        // Play only publishes the enlarged card through cardAction and fades the buttons out; no
        // card effect is applied here.
        playBtn.onTouchUpInside += a =>
        {
            for (var j = 0; j < cards.Count; j++)
            {
                if (cards[j].Enlarged)
                {
                    var card = cards[j];
                    cardAction = card;

                    DisableActionBtns();
                    
                    break;
                }
            }
        };

        this.selectCardsBtn = UIHelp.CreateUIFadeButton(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
        selectCardsBtn.addText(Master.FONT2, "Select", 0.7f * Master.uiScale, Color.white);
        selectCardsBtn.setSize(selectCardsBtn.width * Master.uiScale, selectCardsBtn.height * Master.uiScale2);
        selectCardsBtn.positionFromBottom(0.14f, -BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
        this.selectCardsBtn.FadeInstantly(false);

        // Adds the enlarged card to the caller's list from SetSelectCardsMode. Once the count
        // reaches the target, SelectCardsModeActive turns false and Done stays hidden.
        this.selectCardsBtn.onTouchUpInside += a =>
        {
            for(int i = 0; i < cards.Count; ++i)
            {
                var card = cards[i];
                if (card.Enlarged)
                {
                    selectedCards.Add(card);
                    if(selectedCardsAreRemoved)
                    {
                        // Picked cards shrink away only when the request said they are removed;
                        // otherwise they stay in the hand.
                        master.StartCoroutine(card.ShrinkCardToRemoveIt());
                    }

                    this.selectCardsBtn.Fade(false);
                    this.backBtn.hidden = true;
                    this.backBtn.text.hidden = true;

                    if(this.selectLessCardsText != null)
                    {
                        this.selectCardsDoneBtn.text.text = this.selectLessCardsText(selectedCards.Count);
                        // Done is shown only while fewer cards than the target are picked and the
                        // card just picked met the condition.
                        this.selectCardsDoneBtn.Fade(selectedCards.Count < this.selectCardsCount && (this.selectCardCondition == null || this.selectCardCondition(card)));
                    }

                    break;
                }
            }
        };

        this.selectCardsDoneBtn = UIHelp.CreateUIFadeButton(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
        this.selectCardsDoneBtn.addText(Master.FONT2, "Done", 0.7f * Master.uiScale, Color.white);
        this.selectCardsDoneBtn.setSize(this.selectCardsDoneBtn.width * Master.uiScale, this.selectCardsDoneBtn.height * Master.uiScale2);
        this.selectCardsDoneBtn.positionFromBottom(0.14f, -BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
        this.selectCardsDoneBtn.FadeInstantly(false);

        // Zeroing the target count makes SelectCardsModeActive false, which ends the pick with
        // whatever has been chosen so far.
        this.selectCardsDoneBtn.onTouchUpInside += a =>
        {
            this.selectCardsCount = 0;
            this.selectCardsDoneBtn.Fade(false);
        };

        discardBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
        discardBtn.addText(Master.FONT2, "Redraw", 0.7f * Master.uiScale, Color.white);
        discardBtn.setSize(discardBtn.width * Master.uiScale, discardBtn.height * Master.uiScale2);
        discardBtn.positionFromBottom(0.14f, BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
        discardBtn.hidden = true;
        discardBtn.text.hidden = true;

        // Discards every enlarged card and draws a replacement into its slot.
        discardBtn.onTouchUpInside += a =>
        {
            for (var j = 0; j < cards.Count; j++)
            {
                var card = cards[j];
                if (card.Enlarged)
                {
                    master.StartCoroutine(CardDiscard(card, true));

                    DisableActionBtns();
                }
            }
            
            this.aCardWasDiscarded = true;
            // Read after the loop, though the discard coroutines have only started by this point.
            if (CombatState.remainingPlayerDiscardActions == 0)
            {
                this.discardBtn.hidden = true;
                this.discardBtn.text.hidden = true;
            }
        };

        // Icons and labels are built hidden; Update reveals the ones that fit the clicked card.
        cardIcon_Redraw = Master.UI_ATLAS1.addSprite("Card_Redraw.png", 0, 0, 5);
        cardIcon_Redraw.setSize(cardIcon_Redraw.width * Master.uiScale, cardIcon_Redraw.height * Master.uiScale);
        cardIcon_Redraw.parentUIObject = discardBtn;
        cardIcon_Redraw.positionFromRight(-0.02f, -0.09f);
        cardIcon_Redraw.hidden = true;

        cardIcon_PositiveRedraw = Master.UI_ATLAS1.addSprite("Card_Redraw_G.png", 0, 0, 5);
        cardIcon_PositiveRedraw.setSize(cardIcon_PositiveRedraw.width * Master.uiScale, cardIcon_PositiveRedraw.height * Master.uiScale);
        cardIcon_PositiveRedraw.parentUIObject = playBtn;
        cardIcon_PositiveRedraw.positionFromRight(0.3f, -0.12f);
        cardIcon_PositiveRedraw.hidden = true;

        cardIcon_Action = Master.UI_ATLAS1.addSprite("Card_Action.png", 0, 0, 5);
        cardIcon_Action.setSize(cardIcon_Action.width * Master.uiScale, cardIcon_Action.height * Master.uiScale);
        cardIcon_Action.parentUIObject = playBtn;
        cardIcon_Action.positionFromRight(-0.01f, -0.097f);
        cardIcon_Action.hidden = true;

        actionLbl = Master.FONT1.addTextInstance(" ", 0f, 0f, 0.6f * Master.uiScale, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        actionLbl.parentUIObject = cardIcon_Action;
        actionLbl.positionFromCenter(0.04f, -0.25f);
        actionLbl.hidden = true;

        redrawLbl = Master.FONT1.addTextInstance("-1", 0f, 0f, 0.6f * Master.uiScale, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        redrawLbl.parentUIObject = cardIcon_Redraw;
        redrawLbl.positionFromCenter(0.075f, -0.265f);
        redrawLbl.hidden = true;

        positiveRedrawLbl = Master.FONT1.addTextInstance(" ", 0f, 0f, 0.6f * Master.uiScale, 0, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        positiveRedrawLbl.parentUIObject = cardIcon_PositiveRedraw;
        positiveRedrawLbl.positionFromCenter(0.075f, -0.265f);
        positiveRedrawLbl.hidden = true;

        backBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        backBtn.addText(Master.FONT2, "Back", 0.7f * Master.uiScale, Color.white);
        // The back button is narrower and taller than the others: 0.65 times the width and 1.3
        // times the height at UI scale.
        backBtn.setSize(backBtn.width * Master.uiScale * 0.65f, backBtn.height * Master.uiScale * 1.3f);
        backBtn.positionFromBottom(0.014f, 0.1f);
        backBtn.hidden = true;
        backBtn.text.hidden = true;

        backBtn.onTouchUpInside += a =>
        {
            EnlargedCardHand = -1;
            foreach (Card card in cards)
            {
                if (card.Enlarged)
                {
                    master.StartCoroutine(card.ShrinkCardToHand());
                    DisableActionBtns();
                    break;
                }
            }
        };

        // The camera and Enabled turn on before the one-second wait, and the slot positions below
        // are computed after it.
        deckCamera.gameObject.SetActive(true);
        Enabled = true;
        yield return new WaitForSeconds(1);

        // Card size in world units; TuningParameters sizes are scaled by 10 here, as they are
        // elsewhere in this class.
        float cardWidth = TuningParameters.CARD_SIZE.x * 10;
        float cardHeight = TuningParameters.CARD_SIZE.z * 10;

        // World y of the bottom edge of the screen.
        float cardY = deckCamera.ScreenToWorldPoint(new Vector3(0, 0, 0)).y;
        // The start x centres the four slots on the camera: slot i sits at camX - 1.5(w + offset)
        // + i(w + offset). With w 100 and offset 10, the slots fall at -165, -55, 55 and 165 from
        // the centre.
        float startXPos = deckCamera.transform.position.x - 1.5f * cardWidth - TuningParameters.CARD_OFFSET * 1.5f;
        Vector3 startPosition = new Vector3(startXPos, cardY, -20);

        for (int i = 0; i < handLocations.Length; i++)
        {
            handLocations[i] = startPosition + i * (new Vector3(cardWidth + TuningParameters.CARD_OFFSET, 0, 0));
            // Each slot rises 10% of a card height above the bottom edge, less the playable lift,
            // so a lifted card ends 10% up.
            handLocations[i].y += cardHeight * 0.1f - playableHandOffset.y;

            // Giving z values based on x value, so lower x values will be at back
            handLocations[i].z -= i;
        }

        if (!fromSavedGame)
        {
            yield return master.StartCoroutine(Draw4NewCards());
        } 
        else
        {
            yield return master.StartCoroutine(DrawSavedCardsToHand());
        }

        // Units, combat and deck are saved together and then flushed, so a reload finds the hand
        // as it was just drawn.
        Profile.SavePlayerUnits();
        Profile.SaveCombat(combatState);
        Instance().SaveCards();
        Profile.Flush();

        initializingDeck = false;
    }

    /// <summary>
    /// Writes the deck and the pending draw count together; LoadCards and InitDeck read them back.
    /// </summary>
    public void SaveCards()
    {
        Profile.SaveCards(cards);
        Profile.SaveCardsToDraw(cardsStillToDraw);
    }

    /// <summary>
    /// Leaves combat. It saves, destroys every card object and the combat buttons, and empties the
    /// slot cache; the cards stay in the list.
    /// </summary>
    public void CleanDeck() 
    {
        mode = Mode.Initial;
        SaveCards();

        for(int i = 0; i < cards.Count; ++i)
        {
            cards[i].DestroyObjects();
        }

        for(int i = 0; i < cardsInHand.Length; ++i)
        {
            cardsInHand[i] = null;
        }

        if (playBtn != null)
        {
            playBtn.destroy();
        }

        if(cardIcon_Action != null)
        {
            cardIcon_Action.destroy();
        }

        if(actionLbl != null)
        {
            actionLbl.destroy();
        }

        if(redrawLbl != null)
        {
            redrawLbl.destroy();
        }

        if (cardIcon_Redraw != null)
        {
            cardIcon_Redraw.destroy();
        }

        if (backBtn != null)
        {
            backBtn.destroy();
        }

        if(discardBtn != null)
        {
            discardBtn.destroy();
        }

        if(cardIcon_PositiveRedraw != null)
        {
            cardIcon_PositiveRedraw.destroy();
        }

        if(positiveRedrawLbl != null)
        {
            positiveRedrawLbl.destroy();
        }
    }

    public void DisableBackButton() {
        this.backBtn.hidden = true;
        this.backBtn.text.hidden = true;
    }

    /// <summary>
    /// Counts cards of a category across every pile, not only the deck pile.
    /// </summary>
    public int AmountCardsInDeckOfCategory(Card.Category category)
    {
        int amount = 0;

        foreach (Card currentCard in cards)
        {
            if (currentCard.CardCategory == category)
            {
                ++amount;
            }
        }

        return amount;
    }

    /// <summary>
    /// Counts only cards that report being in the hand.
    /// </summary>
    public int AmountCardsInHandOfCategory(Card.Category category)
    {
        int amount = 0;

        foreach (Card currentCard in cards)
        {
            if (currentCard.CardCategory == category && currentCard.InHand)
            {
                ++amount;
            }
        }

        return amount;
    }

    /// <summary>
    /// Counts every owned card of a type, in any pile; the scroll views show this number.
    /// </summary>
    public int AmountCardsInDeckOfType(Card.Type type)
    {
        int amount = 0;

        foreach (Card currentCard in cards)
        {
            if (currentCard.CardType == type)
            {
                ++amount;
            }
        }

        return amount;
    }

    /// <summary>
    /// Shows emperor portraits in a scroll view with title, description, level and buttons. With
    /// onlyCurrent true, only the current emperor is listed and the choose button is hidden.
    /// </summary>
    public void OpenEmperorScroll(bool onlyCurrent)
    {
        List<Emperor> emperorList;

        LevelState.windowVisible = true;

        deckCamera.gameObject.SetActive(true);
        if (onlyCurrent)
        {
            emperorList = new List<Emperor>(1);
            emperorList.Add(EmperorManager.Instance().current);
        }
        else
        {
            emperorList = EmperorManager.Instance().emperorProfiles;
        }

        mode = Mode.EMPEROR_SELECTION;
        SoundManager.Instance().PlayDelayedSoundClip("Card Swoosh", false, .1f);

        // Portraits start 147 units above the camera centre, and sit lower during tutorials and on
        // square screens.
        Vector3 smallCardScrollPosition = deckCamera.transform.position + new Vector3(0, 147, 10);

        if (Tutorial.state != Tutorial.State.NONE)
        {
            smallCardScrollPosition.y -= 20;
        }

        if (UnityEngine.Camera.main.aspect == 1f)
        {
            smallCardScrollPosition.y -= 30;
        }

        Vector3 cardPosition = smallCardScrollPosition;

        // Portrait scale is the card size times the enlarge scale, 0.8 and the usual factor of 10;
        // the small scale is half of that.
        largeCardScrollScale = new Vector3(TuningParameters.CARD_SIZE.x, 1, TuningParameters.CARD_SIZE.z) * TuningParameters.CARD_ENLARGE_SCALE * 0.8f * 10;
        smallCardScrollScale = largeCardScrollScale * .5f;

        // Square screens shrink portraits to 70% and tighten the spacing, and cardsXOffset keeps
        // this value for later scrolls.
        if (UnityEngine.Camera.main.aspect == 1f)
        {
            largeCardScrollScale *= .7f;
            smallCardScrollScale *= .7f;
            cardsXOffset = TuningParameters.CARD_SIZE.x * 1.15f * 16;
        }

        //placements
        int emperorsAvailable = EmperorManager.Instance().emperorProfiles.Count;
        // Finds the current emperor's index; if it is not in the profile list, the index stays 0.
        int currentEmporerActiveIndex = 0;
        for (int i = 0; i < emperorsAvailable; i++)
        {
            if (EmperorManager.Instance().current == EmperorManager.Instance().emperorProfiles[i])
            {
                currentEmporerActiveIndex = i;
            }
        }

        // Portraits are laid out one offset apart from the start. When there are more than two,
        // the last one goes one offset left of the first. With four emperors, the offsets are 0,
        // 1, 2 and -1.
        for (int i = 0; i < emperorsAvailable; i++)
        {
            if (!onlyCurrent || (onlyCurrent && i == currentEmporerActiveIndex))
            {
                GameObject currentEmperorPortrait = (EmperorManager.Instance().emperorProfiles[i].EmperorPortrait());
                currentEmperorPortrait.SetActive(true);

                if ((i == emperorsAvailable - 1) && (emperorsAvailable > 2))
                {
                    cardPosition = smallCardScrollPosition;
                    cardPosition.x -= cardsXOffset;
                }

                currentEmperorPortrait.transform.localScale = largeCardScrollScale;
                cardPosition.x += cardsXOffset;
                // In single mode, the current portrait is placed at the start, then moved one
                // offset left for the senator or one right for the wizard, before the shift below.
                if (onlyCurrent && i == currentEmporerActiveIndex)
                {
                    cardPosition = smallCardScrollPosition;
                    if (EmperorManager.Instance().emperorProfiles[i] == EmperorManager.Instance().senator)
                    {
                        cardPosition.x -= cardsXOffset;
                    }
                    if (EmperorManager.Instance().emperorProfiles[i] == EmperorManager.Instance().wizard)
                    {
                        cardPosition.x += cardsXOffset;
                    }
                    currentEmperorPortrait.transform.position = new Vector3(cardPosition.x, cardPosition.y * 1.05f, cardPosition.z);
                }
                else
                {
                    currentEmperorPortrait.transform.position = new Vector3(cardPosition.x - cardsXOffset, cardPosition.y * 1.05f, cardPosition.z);
                }

            }
        }


        // Shifts every listed portrait by one offset right when the current index is above 1, and
        // otherwise left by the index times the offset; index 1 moves all of them one offset left.
        foreach (Emperor emp in emperorList)
        {
            emp.EmperorPortrait().transform.position =
                new Vector3(emp.EmperorPortrait().transform.position.x + ((currentEmporerActiveIndex > 1) ? cardsXOffset : (-(cardsXOffset * currentEmporerActiveIndex))),
                    emp.EmperorPortrait().transform.position.y,
                    emp.EmperorPortrait().transform.position.z);
        }

        emperorDescriptionPanel = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 1);
        emperorDescriptionPanel.setSize(emperorDescriptionPanel.width * 1.27f * Master.uiScale2, -emperorDescriptionPanel.height * 1.27f * Master.uiScale2);
        emperorDescriptionPanel.positionFromBottom(0.335f, 0f);

        emperorNameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
        emperorNameBanner.setSize(emperorNameBanner.width * 1.76f * Master.uiScale2, emperorNameBanner.height * Master.uiScale2);
        emperorNameBanner.positionFromTop(-0.04f, 0f);

        // The labels start with the current emperor; the scroll callback below rewrites them as
        // the centred portrait changes.
        emperorNameLbl = Master.FONT1.addTextInstance(EmperorManager.Instance().current.EmperorTitle(), 0, 0, 0.58f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
        emperorNameLbl.parentUIObject = emperorNameBanner;
        emperorNameLbl.positionFromCenter(0.05f, 0f);

        emperorDescriptionLbl = Master.FONT1.addTextInstance(EmperorManager.Instance().current.EmperorDescription(), 0, 0, 0.58f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        emperorDescriptionLbl.parentUIObject = emperorDescriptionPanel;
        emperorDescriptionLbl.positionFromBottomLeft(0.35f, 0.073f);

        emperorLevelLbl = Master.FONT1.addTextInstance("level " + EmperorManager.Instance().current.Level + " - goal: " + EmperorManager.Instance().current.GetTargetScore() + " points", 0, 0, 0.58f * Master.uiScale2, 8, new Color(0f, 0.627451f, 0f), UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        emperorLevelLbl.parentUIObject = emperorDescriptionPanel;
        emperorLevelLbl.positionFromBottom(0.35f);

        viewEmperorDeckBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        viewEmperorDeckBtn.addText(Master.FONT2, "Preview Deck", 0.73f * Master.uiScale2, Color.white);
        viewEmperorDeckBtn.setSize(viewEmperorDeckBtn.width * Master.uiScale2 * 1.5f, viewEmperorDeckBtn.height * Master.uiScale2);
        viewEmperorDeckBtn.parentUIObject = emperorDescriptionPanel;
        viewEmperorDeckBtn.positionFromTop(0.64f, -0.193f);

        // Swaps the emperor screen for a scroll of the current emperor's starting deck, whose
        // cards are added to the card list. Its back button removes those cards again and reopens
        // the emperor screen.
        viewEmperorDeckBtn.onTouchUpInside += a =>
        {
            CloseEmperorScroll();

            foreach (var cardType in EmperorManager.Instance().current.StartingDeck())
            {
                cards.Add(GetNewCard(cardType));
            }

            mode = Mode.EMPEROR_DECKVIEW;
            OpenCardScroll();

            viewEmperorDeckBackBtn.hidden = false;
            viewEmperorDeckBackBtn.text.hidden = false;
        };
        viewEmperorDeckBtn.hidden = true;
        viewEmperorDeckBtn.text.hidden = true;

        selectEmperorBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        selectEmperorBtn.addText(Master.FONT2, "Choose Emperor", 0.89f * Master.uiScale2, Color.white);
        selectEmperorBtn.setSize(selectEmperorBtn.width * Master.uiScale2 * 1.77f, selectEmperorBtn.height * 1.25f * Master.uiScale2);
        selectEmperorBtn.parentUIObject = emperorDescriptionPanel;
        selectEmperorBtn.positionFromTop(1.084f, 0f);

        // Commits the choice. It leaves for the level, wipes the save data, replaces the deck with
        // the chosen emperor's starting cards and saves them.
        selectEmperorBtn.onTouchUpInside += a =>
        {
            master.ChangeState(Master.State.LevelState);
            CloseEmperorScroll();

            Profile.ClearSaveData();
            this.RemoveAllCards();
            this.LoadInitialCards();
            this.SaveCards();
        };

        if (onlyCurrent)
        {
            selectEmperorBtn.hidden = true;
            selectEmperorBtn.text.hidden = true;
        }

        selectEmperorBackBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        selectEmperorBackBtn.addText(Master.FONT2, "Back", 0.7f * Master.uiScale2, Color.white);
        selectEmperorBackBtn.setSize(selectEmperorBackBtn.width * Master.uiScale2, selectEmperorBackBtn.height * Master.uiScale2);
        selectEmperorBackBtn.parentUIObject = emperorDescriptionPanel;
        selectEmperorBackBtn.positionFromTop(0.64f, 0f);

        // In full selection, going back returns to the main menu and clears the deck; in single
        // mode, it asks the level state to close the view.
        selectEmperorBackBtn.onTouchUpInside += a =>
        {
            if (!onlyCurrent)
            {
                master.ChangeState(Master.State.MainMenuState);
                CloseCardScroll();

                RemoveAllCards();
                CleanDeck();
            }
            else
            {
                ((LevelState)master.GetGameState(Master.State.LevelState)).CloseCurrentEmperor();
            }

            CloseEmperorScroll();
        };

        viewEmperorDeckBackBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        viewEmperorDeckBackBtn.addText(Master.FONT2, "Back", 0.7f * Master.uiScale2, Color.white);
        viewEmperorDeckBackBtn.setSize(viewEmperorDeckBackBtn.width * Master.uiScale2, viewEmperorDeckBackBtn.height * Master.uiScale2);
        viewEmperorDeckBackBtn.positionFromTop(0.75f, 0f);

        // Removes the previewed starting cards and returns to the full emperor list.
        viewEmperorDeckBackBtn.onTouchUpInside += a =>
        {
            viewEmperorDeckBackBtn.hidden = true;
            viewEmperorDeckBackBtn.text.hidden = true;
            CloseCardScroll();
            this.RemoveAllCards();
            CleanDeck();

            OpenEmperorScroll(false);
        };
        viewEmperorDeckBackBtn.hidden = true;
        viewEmperorDeckBackBtn.text.hidden = true;

        // Scroll view over the listed portraits. Its last callback receives the index nearest the
        // camera, which becomes the current emperor and refreshes the labels if they still exist.
        emperorScrollView = new ScrollView<Emperor>(emperorList, deckCamera, true, cardsXOffset, 
        g => g.EmperorPortrait(), null, null, nearestEmperorToCamera =>
            {
                EmperorManager.Instance().current = emperorList[nearestEmperorToCamera];
                if (emperorDescriptionLbl != null)
                {
                    emperorDescriptionLbl.text = EmperorManager.Instance().current.EmperorDescription();
                    emperorLevelLbl.text = "level " + EmperorManager.Instance().current.Level + " - goal: " + EmperorManager.Instance().current.GetTargetScore() + " points";
                    emperorNameLbl.text = EmperorManager.Instance().current.EmperorTitle();

                    emperorDescriptionLbl.refreshAnchorInformation();
                    emperorDescriptionLbl.refreshPosition();
                }
            });

    }

    /// <summary>
    /// Destroys the emperor UI and portraits and returns the mode to Initial. Each element is
    /// null-checked before it is destroyed, so a repeated call skips what is already gone.
    /// </summary>
    public void CloseEmperorScroll()
    {
        mode = Mode.Initial;

        if (emperorNameLbl != null)
        {
            emperorNameLbl.destroy();
        }

        if (emperorNameBanner != null)
        {
            emperorNameBanner.destroy();
        }

        if (emperorDescriptionPanel != null)
        {
            emperorDescriptionPanel.destroy();
        }

        if (emperorDescriptionLbl != null)
        {
            emperorDescriptionLbl.destroy();
        }

        if (emperorLevelLbl != null)
        {
            emperorLevelLbl.destroy();
        }

        if (viewEmperorDeckBtn != null)
        {
            viewEmperorDeckBtn.destroy();
        }

        if (selectEmperorBtn != null)
        {
            selectEmperorBtn.destroy();
        }

        if (selectEmperorBackBtn != null)
        {
            selectEmperorBackBtn.destroy();
            selectEmperorBackBtn = null;
        }

        foreach (Emperor emp in EmperorManager.Instance().emperorProfiles)
        {
            emp.DestroyPortrait();
        }

        emperorNameLbl = null;
        emperorNameBanner = null;
        emperorDescriptionPanel = null;
        emperorDescriptionLbl = null;
        viewEmperorDeckBtn = null;
        selectEmperorBtn = null;

        emperorScrollView = null;
    }

    /// <summary>
    /// Opens the deck viewer. Cards are sorted by category, and only the first card of each type
    /// gets a game object, so duplicates appear once with a count label.
    /// </summary>
    public void OpenCardScroll()
    {
        LevelState.windowVisible = true;
        deckCamera.gameObject.SetActive(true);
        mode = Mode.Deck_Window;
        SoundManager.Instance().PlayDelayedSoundClip("Card Swoosh", false, .1f);

        // LINQ OrderBy is stable, so cards of the same category keep their relative order; the
        // list field is replaced by the sorted copy.
        cards = cards.OrderBy(item => item.CardCategory).ToList();

        differentScrollCards = cards.GroupBy(c => c.CardType).Select(g => g.First()).ToList();

        Vector3 smallCardScrollPosition = deckCamera.transform.position + new Vector3(0, 105, 10);

        if (Tutorial.state != Tutorial.State.NONE)
        {
            smallCardScrollPosition.y -= 20;
        }

        if (UnityEngine.Camera.main.aspect == 1f)
        {
            smallCardScrollPosition.y -= 50;
        }

        Vector3 cardX = smallCardScrollPosition;
        largeCardScrollScale = new Vector3(TuningParameters.CARD_SIZE.x, 1, TuningParameters.CARD_SIZE.z) * TuningParameters.CARD_ENLARGE_SCALE * 0.8f * 10;
        smallCardScrollScale = largeCardScrollScale * .5f;

        if (UnityEngine.Camera.main.aspect == 1f)
        {
            cardsXOffset = TuningParameters.CARD_SIZE.x * 1.15f * 18;
            largeCardScrollScale *= .8f;
            smallCardScrollScale *= .8f;
        }

        // As in the emperor scroll, when there are more than two entries the last goes one offset
        // left of the first.
        for (int i = 0, incrementsNeeded = differentScrollCards.Count; i < incrementsNeeded; i++)
        {
            var card = differentScrollCards[i];
            card.Visible = true;

            if ((i == incrementsNeeded - 1) && incrementsNeeded > 2)
            {
                cardX = smallCardScrollPosition;
                cardX.x -= cardsXOffset;
            }

            card.CreateGameObject(cardX, false);
            card.go.transform.localScale = largeCardScrollScale;
            cardX.x += cardsXOffset;

            // Labels are switched off and the card is told it now sits in a scroll view, which
            // separates it from its hand display.
            card.ToggleLabels(false);
            card.OnCardInScrollView();
        }

        cards.ForEach(c => c.UpdateShowAsClickable(true));

        activeCardTypeInScroll = Card.Type.Initial;
        // Scroll view over the full list. The second argument refreshes a card's count label on
        // each update, the third marks cards being trashed, and the last records the type nearest
        // the camera.
        cardScrollView = new ScrollView<Card>(cards, deckCamera, true, cardsXOffset, c => c.go, card =>
        {
            card.UpdateAmountLabel(Instance().AmountCardsInDeckOfType(card.CardType));
            card.Update(true);
        },
            // trash
            card =>
            {
                return card.isBeingTrashed;
            }, nearestCardToCameraIndex => {
                activeCardTypeInScroll = cards[nearestCardToCameraIndex].CardType;
                return;
            });
    }

    /// <summary>
    /// Builds the table once, then returns the cached list of types whose category has the given
    /// integer value. It covers types 0 through 22 in six category slots; a category value of 6 or
    /// more would throw.
    /// </summary>
    private List<Card.Type> GetCardTypesOfCategory(Card.Category category)
    {
        if (cardTypePerCategory == null)
        {
            cardTypePerCategory = new List<Card.Type>[6];
            for (var index = 0; index < cardTypePerCategory.Length; index++)
            {
                cardTypePerCategory[index] = new List<Card.Type>();
            }

            for (var i = 0; i < 23; ++i)
            {
                var cardType = (Card.Type)i;
                var cardCategory = GetCardCategory(cardType);
                var categoryIndex = (int)cardCategory;
                cardTypePerCategory[categoryIndex].Add(cardType);
            }
        }

        return cardTypePerCategory[(int)category];
    }

    public bool HasCardsForSpoils()
    {
        return spoilsCards.Count > 0;
    }

    /// <summary>
    /// Fills spoilsCards with distinct random card types: actionCards from category value 1 and
    /// spellCards from value 2, with value 0 always getting none. If a category runs out of unused
    /// types, fewer cards are offered. The result is saved.
    /// </summary>
    public void PickCardsForSpoils(int actionCards, int spellCards)
    {
        spoilsCards.Clear();

        mode = Mode.SELECT_SPOILS;

        var categoryAmounts = new int[]
        {
            0, // Nothing
            actionCards,
            spellCards
        };

        for (var categoryIndex = 0; categoryIndex < categoryAmounts.Length; categoryIndex++)
        {
            var category = (Card.Category) categoryIndex;
            var amountNeeded = categoryAmounts[categoryIndex];
            var cardTypesOfCategory = GetCardTypesOfCategory(category);

            for (; amountNeeded > 0; --amountNeeded)
            {
                var nextCandidate = Card.Type.Initial;
                var numberFound = 0;

                // Reservoir sampling: the k-th unused type replaces the pick with chance 1/k,
                // which gives each of n types a 1/n chance. With three types, the first is taken,
                // the second replaces it half the time, and the third replaces the pick a third of
                // the time.
                for (var i = 0; i < cardTypesOfCategory.Count; ++i)
                {
                    var candidateCardType = cardTypesOfCategory[i];
                    // Types already in spoilsCards are skipped, so no type is offered twice.
                    var newCardNeeded = spoilsCards.Find(c => c.CardType == candidateCardType) == null;
                    if (newCardNeeded)
                    {
                        numberFound++;
                        if (UnityEngine.Random.Range(0, numberFound) == 0)
                        {
                            nextCandidate = candidateCardType;
                        }
                    }
                }

                // With no unused type left, this pass adds nothing; the remaining passes for the
                // category find none either.
                if(numberFound > 0)
                {
                    spoilsCards.Add(GetNewCard(nextCandidate));
                }
            }
        }

        Profile.SaveSpoilsCards(spoilsCards);
    }

    /// <summary>
    /// Shows spoilsCards as a scroll for picking one card, with a banner, a count label, and select
    /// and no-card buttons. It expects spoilsCards to be non-empty with its first card given a game
    /// object, since the scale is read from it. The choice is left in selectedRandomCard and
    /// doneChosingACard.
    /// </summary>
    public void OpenRandomCardScroll(Mode mode, string bannertext, bool free, bool inCombat)
    {
        if (UnityEngine.Camera.main.aspect == 1f)
        {
            cardsXOffset = TuningParameters.CARD_SIZE.x * 1.15f * 19;
        }

        this.mode = mode;
        LevelState.windowVisible = true;
        doneChosingACard = false;

        deckCamera.gameObject.SetActive(true);
        SoundManager.Instance().PlayDelayedSoundClip("Card Swoosh", false, .1f);

        Vector3 smallCardScrollPosition = deckCamera.transform.position + new Vector3(0, 50, 10);

        if (UnityEngine.Camera.main.aspect == 1f)
        {
            smallCardScrollPosition.y -= 50;
        }

        // Cards start one offset left of the centre position.
        Vector3 cardPosition = smallCardScrollPosition - new Vector3(cardsXOffset, 0, 0);

        int availableSpoilCards = 0;

        // A spoils card is skipped when another card of the same type is already enlarged.
        foreach (Card card in spoilsCards)
        {
            var foundIt = false;
            foreach (Card card2 in spoilsCards)
            {
                if (card != card2)
                {
                    if (card.CardType == card2.CardType && card2.Enlarged)
                    {
                        foundIt = true;
                    }
                }
            }

            if (!foundIt) // found only valid spoils
            {
                ++availableSpoilCards;
                card.Visible = true;
                card.CreateGameObject(cardPosition, false);
                // Spoils cards are scaled at 0.825, a little above the 0.8 used in the deck
                // viewer.
                card.go.transform.localScale = new Vector3(TuningParameters.CARD_SIZE.x, 1, TuningParameters.CARD_SIZE.z) * TuningParameters.CARD_ENLARGE_SCALE * 0.825f * 10;
                cardPosition.x += cardsXOffset;

                card.ToggleLabels(false);
                card.OnCardInScrollView();
            }
        }

        largeCardScrollScale = spoilsCards[0].go.transform.localScale;
        smallCardScrollScale = largeCardScrollScale * .5f;

        if (UnityEngine.Camera.main.aspect == 1f)
        {
            largeCardScrollScale *= .8f;
            smallCardScrollScale *= .8f;
        }

        activeCardTypeInScroll = Card.Type.Initial;

        var position = 0f;
        // On narrow screens with an aspect of at most 0.6, the banner moves down and the select
        // button and count label move up.
        if (UnityEngine.Camera.main.aspect <= 0.6f)
        {
            position = 0.04f;
        }

        nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
        nameBanner.setSize(nameBanner.width * Master.uiScale2 * 1.53f, nameBanner.height * Master.uiScale2);
        nameBanner.positionFromTop(position, 0);

        smallHeader = Master.FONT1.addTextInstance(bannertext, 0f, 0f, 0.6f * Master.uiScale, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        smallHeader.parentUIObject = nameBanner;
        smallHeader.positionFromCenter(0.03f, 0f);

        string getCardText = "Choose Card";
        if (mode == Mode.SELECT_SPOILS)
        {
            getCardText = "Take card";
        }

        float h2 = 0.83f;
        float h3 = 0.78f;
        if (UnityEngine.Camera.main.aspect <= 0.6f)
        {
            h2 = 0.77f;
            h3 = 0.72f;
        }

        cardCountLbl = Master.FONT1.addTextInstance(" ", 0f, 0f, 0.6f * Master.uiScale, 4, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
        cardCountLbl.positionFromTop(h3, 0);

        selectBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        selectBtn.addText(Master.FONT2, getCardText, 0.7f * Master.uiScale, Color.white);
        selectBtn.setSize(selectBtn.width * Master.uiScale2 * 1.1f, selectBtn.height * Master.uiScale2);
        selectBtn.positionFromTop(h2, -0f);
        selectBtnOriginalWidth = selectBtn.width;

        // Modes that allow declining move select left, making room for the no-card button on the
        // right.
        if (mode == Mode.AFTER_UPGRADE || mode == Mode.SHAMAN_HUT)
        {
            selectBtn.positionFromTop(h2, -0.13f);
        }

        // A paid spell is taken only when the gems cover the current cost, which is then deducted;
        // otherwise the press does nothing. Free picks and non-spell cards are taken at once.
        // Closing the scroll is left to the caller.
        selectBtn.onTouchUpInside += a =>
        {
            if (!free && GetCardTypeData(activeCardTypeInScroll).Category == Card.Category.Spell)
            {
                if (Profile.gems >= EmperorManager.Instance().SpellCardGemCost())
                {
                    selectedRandomCard = activeCardTypeInScroll;
                    doneChosingACard = true;

                    Profile.gems -= EmperorManager.Instance().SpellCardGemCost();
                }
            }
            else
            {
                selectedRandomCard = activeCardTypeInScroll;
                doneChosingACard = true;
            }
        };

        selectNoneBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
        selectNoneBtn.addText(Master.FONT2, "No card", 0.7f * Master.uiScale2, Color.white);
        selectNoneBtn.setSize(selectNoneBtn.width * Master.uiScale * 1f, selectNoneBtn.height * Master.uiScale);
        selectNoneBtn.positionFromTop(0.79f, 0.13f);

        // Declining records no card and closes the scroll at once.
        selectNoneBtn.onTouchUpInside += a =>
        {
            selectedRandomCard = Card.Type.Initial;
            doneChosingACard = true;
            CloseRandomCardScroll();
        };

        // Built in every mode but usable only in the upgrade and hut modes.
        selectNoneBtn.disabled = true;
        selectNoneBtn.hidden = true;
        selectNoneBtn.text.hidden = true;

        if (mode == Mode.AFTER_UPGRADE || mode == Mode.SHAMAN_HUT)
        {
            selectNoneBtn.disabled = false;
            selectNoneBtn.hidden = false;
            selectNoneBtn.text.hidden = false;
        }

        spoilsCards.ForEach(c => c.UpdateShowAsClickable(true));

        cardScrollView = new ScrollView<Card>(spoilsCards, deckCamera, false, cardsXOffset, c => c.go, card =>
        {
            card.Update(true);
        },
            // trash
            card =>
            {
                return card.isBeingTrashed;
            },
             nearestCardToCameraIndex => {

                 activeCardTypeInScroll = spoilsCards[nearestCardToCameraIndex].CardType;

                 // Label example: cost 3 with 5 gems reads "Select Card - cost: 3 gems (5)" at
                 // twice the original width; with 1 gem it reads "Need more gems (2)" at 1.7 times
                 // the width.
                 if (!free && GetCardTypeData(activeCardTypeInScroll).Category == Card.Category.Spell)
                 {
                     int cost = EmperorManager.Instance().SpellCardGemCost();
                     if (Profile.gems >= cost)
                     {
                         selectBtn.text.text = "Select Card - cost: " + cost + " gem" + ((cost > 1) ? "s" : "") + " (" + Profile.gems + ")";
                         selectBtn.setSpriteImage("ArmyPanelBtn2.png");
                         selectBtn.setSize(selectBtnOriginalWidth * 2f, selectBtn.height);
                         selectBtn.refreshPosition();
                     }
                     else
                     {
                         {
                             selectBtn.text.text = "Need more gems (" + (cost - Profile.gems) + ")";
                             selectBtn.setSpriteImage("ArmyPanelBtn2dn.png");
                             selectBtn.setSize(selectBtnOriginalWidth * 1.7f, selectBtn.height);
                             selectBtn.refreshPosition();
                         }
                     }
                 }
                 else
                 {
                     selectBtn.text.text = "Select card";
                     selectBtn.setSpriteImage("ArmyPanelBtn2.png");
                     selectBtn.setSize(selectBtnOriginalWidth, selectBtn.height);
                     selectBtn.refreshPosition();
                 }

                 // Tells the player how many cards of the centred type they already own, in any
                 // pile.
                 int amount = Instance().AmountCardsInDeckOfType(activeCardTypeInScroll);
                 if (amount == 0)
                 {
                     cardCountLbl.text = "You have none of this card.";
                 } else {
                     cardCountLbl.text = "You already have " + amount + " of this card.";
                 }
             });
    }

    /// <summary>
    /// Closes the deck viewer after saving; only cards reporting Enlarged have their objects
    /// destroyed here.
    /// </summary>
    public void CloseCardScroll()
    {
        LevelState.windowVisible = false;
        mode = Mode.Initial;
        SaveCards();

        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].Enlarged)
            {
                cards[i].DestroyObjects();
            }
        }

        cardScrollView = null;
        SoundManager.Instance().PlayDelayedSoundClip("Cards Shuffling", false, .1f);
    }

    /// <summary>
    /// Adds the chosen card, if any, and bumps the matching CombatState gained counter. It then
    /// destroys the candidates and the scroll UI and saves an empty spoils list. It must follow
    /// OpenRandomCardScroll, because it destroys that UI without null checks.
    /// </summary>
    public void CloseRandomCardScroll()
    {
        if(selectedRandomCard != Card.Type.Initial)
        {
            var category = GetCardCategory(selectedRandomCard);
            if (category == Card.Category.Action)
            {
                CombatState.actionCardsGained++;
            }
            else if (category == Card.Category.Spell)
            {
                CombatState.spellCardsGained++;
            } else if(category == Card.Category.Grit)
            {
                CombatState.gritCardsGained++;
            }else if(category == Card.Category.Valor)
            {
                CombatState.valorCardsGained++;
            }

            AddCard(selectedRandomCard);
        }

        selectedRandomCard = Card.Type.Initial;
        LevelState.windowVisible = false;
        mode = Mode.Initial;

        for (int i = 0; i < spoilsCards.Count; ++i)
        {
            spoilsCards[i].DestroyObjects();
        }

        // An empty spoils list is saved, so a reload does not offer the same candidates again.
        spoilsCards.Clear();
        Profile.SaveSpoilsCards(spoilsCards);

        selectBtn.destroy();
        cardCountLbl.destroy();
        selectNoneBtn.destroy();
        smallHeader.destroy();
        nameBanner.destroy();
        cardScrollView = null;
    }

    /// <summary>
    /// Does nothing when the card is not in the list.
    /// </summary>
    public void RemoveCard(Card card)
    {
        var index = cards.IndexOf(card);
        if(index >= 0)
        {
            RemoveCard(index);
        }
    }

    /// <summary>
    /// Destroys the card's objects, removes it and saves at once; the index must be in range.
    /// </summary>
    public void RemoveCard(int index)
    {
        cards[index].DestroyObjects();
        cards.RemoveAt(index);

        SaveCards();
    }

    /// <summary>
    /// Walks backwards, so the Strife card removed is the last one in list order; returns false if
    /// there is none.
    /// </summary>
    public bool RemoveStrifeCard()
    {
        for (int i = cards.Count - 1; i >= 0; --i)
        {
            var card = cards[i];
            if (card.CardType == Card.Type.Strife)
            {
                RemoveCard(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Empties the deck and saves the empty list.
    /// </summary>
    public void RemoveAllCards()
    {
        for (int i = 0; i < cards.Count; ++i)
        {
            cards[i].DestroyObjects();
        }

        cards.Clear();

        SaveCards();
    }

    /// <summary>
    /// Builds a fresh card from the table without adding it anywhere; the type must have a table
    /// entry.
    /// </summary>
    public static Card GetNewCard(Card.Type type)
    {
        var cardTypeData = GetCardTypeData(type);
        return new Card(type, cardTypeData.Name, cardTypeData.Description, cardTypeData.Description2, cardTypeData.Category, cardTypeData.PicturePath, cardTypeData.HasPassiveEffect);
    }

    public Card AddCard(Card.Type type)
    {
        var newCard = GetNewCard(type);
        return AddCard(newCard);
    }

    /// <summary>
    /// The achievement unlock is attempted on every add once the deck holds 40 or more cards.
    /// </summary>
    public Card AddCard(Card card)
    {
        cards.Add(card);

        if (cards.Count >= 40)
        {
            AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_card_master);
        }

        return card;
    }

    /// <summary>
    /// Places a copy in the given slot and in the owned list. The copy gets the lifted slot
    /// position and the base slot position.
    /// </summary>
    public Card CopyCard(Card card, int newHandIndex)
    {
        var position = handLocations[newHandIndex];
        
        var newCard = card.Copy(newHandIndex, position + playableHandOffset, position);

        cardsInHand[newHandIndex] = newCard;

        cards.Add(newCard);

        return newCard;
    }

    /// <summary>
    /// Returns the first card reporting Selected, or null.
    /// </summary>
    public Card GetSelectedCard()
    {
        foreach (Card card in cards)
        {
            if (card.Selected)
            {
                return card;
            }
        }

        return null;
    }

    public Card GetEnlargedCard()
    {
        foreach (Card card in cards)
        {
            if (card.Enlarged)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Draws a random deck card, or one reshuffled from the discard pile, and runs the free-card
    /// flow; with nothing to draw, it ends at once.
    /// </summary>
    public IEnumerator DrawFreeEnlargedCard(int handIndex)
    {
        var card = GetCardToDraw();
        return DrawFreeEnlargedCard(card, handIndex);
    }

    /// <summary>
    /// Brings a card into a slot already enlarged, then loops until the player plays it
    /// successfully or discards it. WasFreeCard stays true during the choice, so a saved game can
    /// resume it through DrawSavedCardsToHand.
    /// </summary>
    public IEnumerator DrawFreeEnlargedCard(Card card, int handIndex)
    {
        if (card != null)
        {
            var playerNotMadeUpMind = true;

            card.WasFreeCard = true;
            card.HandIndex = handIndex;

            var discardsAwarded = combatState.GetEffectiveCardRedrawsAwarded(card.CardType, true);
            // Command gained is the negated effective cost, floored at 0: a cost of -2 gives 2,
            // and a cost of 1 gives 0.
            var cardActionsAwarded = Mathf.Max(0, -combatState.GetEffectiveCardActionsCost(card.CardType, true));

            // The spawn x stays just past the left edge of the screen at any width. With the
            // camera at x 2000 and one unit per pixel, width 768 gives 1600 with the edge at 1616,
            // and width 1536 gives 1200 with the edge at 1232.
            var spawnPosition = new Vector3((1600 - deckCamera.transform.position.x) * Screen.width / 768f + deckCamera.transform.position.x, TuningParameters.CARD_HEIGHT, -40);
            card.CreateGameObject(spawnPosition, true);
            // Layer 10 is set on the card and on its first child, the card back.
            card.go.layer = 10;
            card.go.transform.GetChild(0).gameObject.layer = 10; //card back

            var handPosition = handLocations[handIndex];
            card.UpdateShowAsClickable(true);

            yield return master.StartCoroutine(card.MoveFromPileToEnlarged(handIndex, handPosition + playableHandOffset, handPosition));

            var showUpperLabel = cardActionsAwarded > 0;
            var showLowerLabel = discardsAwarded > 0;

            while(playerNotMadeUpMind)
            {
                var pressedDiscard = false;
                var pressedPlay = false;

                // These locals shadow the fields, so this flow builds and destroys its own buttons
                // on each pass and leaves the combat buttons untouched.
                UIButton playBtn = null;
                UIButton discardBtn = null;
                UISprite cardIcon_Action = null;
                UITextInstance actionLbl = null;

                UISprite cardIcon_PositiveRedraw = null;
                UITextInstance positiveRedrawLbl = null;

                // Improvisation is never offered for free play, so it cannot chain into itself;
                // discard is always offered.
                var canPlayCard = combatState.CanPlayCardType(card.CardType, true, true) && !(card.CardType == Card.Type.Improvisation);

                discardBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
                discardBtn.addText(Master.FONT2, "Discard", 0.7f * Master.uiScale, Color.white);
                discardBtn.setSize(discardBtn.width * Master.uiScale, discardBtn.height * Master.uiScale2);
                discardBtn.positionFromBottom(0.14f, BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
                discardBtn.onTouchUpInside += a =>
                {
                    pressedDiscard = true;
                };

                if (canPlayCard)
                {
                    playBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
                    playBtn.addText(Master.FONT2, "Play", 0.7f * Master.uiScale, Color.white);
                    playBtn.setSize(playBtn.width * Master.uiScale, playBtn.height * Master.uiScale2);
                    playBtn.positionFromBottom(0.14f, -BUTTON_MIDDLE_OFFSET - BUTTON_EXTRA_OFFSET_TO_LEFT);
                    playBtn.onTouchUpInside += a =>
                    {
                        pressedPlay = true;
                    };

                    if (showUpperLabel)
                    {
                        cardIcon_Action = Master.UI_ATLAS1.addSprite("Card_Action.png", 0, 0, 5);
                        cardIcon_Action.setSize(cardIcon_Action.width * Master.uiScale, cardIcon_Action.height * Master.uiScale);
                        cardIcon_Action.parentUIObject = playBtn;
                        cardIcon_Action.positionFromRight(showLowerLabel ? -0.22f : -0.01f, -0.097f);

                        actionLbl = Master.FONT1.addTextInstance("+" + cardActionsAwarded, 0f, 0f, 0.6f * Master.uiScale, 0, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                        actionLbl.parentUIObject = cardIcon_Action;
                        actionLbl.positionFromCenter(0.04f, -0.25f);

                        cardIcon_Action.setSpriteImage("Card_Action_G.png");
                    }

                    if (showLowerLabel)
                    {
                        cardIcon_PositiveRedraw = Master.UI_ATLAS1.addSprite("Card_Redraw_G.png", 0, 0, 5);
                        cardIcon_PositiveRedraw.setSize(cardIcon_PositiveRedraw.width * Master.uiScale, cardIcon_PositiveRedraw.height * Master.uiScale);
                        cardIcon_PositiveRedraw.parentUIObject = playBtn;
                        cardIcon_PositiveRedraw.positionFromRight(showUpperLabel ? 0.3f : -0.0325f, -0.12f);

                        positiveRedrawLbl = Master.FONT1.addTextInstance("+" + discardsAwarded, 0f, 0f, 0.6f * Master.uiScale, 0, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
                        positiveRedrawLbl.parentUIObject = cardIcon_PositiveRedraw;
                        positiveRedrawLbl.positionFromCenter(0.04f, -0.25f);
                    }
                }

                // Polls once per frame until one of the buttons is pressed.
                while(!pressedPlay && !pressedDiscard)
                {
                    yield return null;
                }

                playBtn?.destroy();
                discardBtn?.destroy();
                cardIcon_Action?.destroy();
                actionLbl?.destroy();
                cardIcon_PositiveRedraw?.destroy();
                positiveRedrawLbl?.destroy();

                if (pressedPlay)
                {
                    yield return master.StartCoroutine(combatState.CardActions(card, true));

                    // A failed effect loops back and offers the choice again; success ends the
                    // loop.
                    playerNotMadeUpMind = !CombatState.cardEffectSuccess;
                    if (CombatState.cardEffectSuccess)
                    {
                        combatState.AfterPlayerCardPlayed(card, true);
                    }
                } else if(pressedDiscard)
                {
                    playerNotMadeUpMind = false;
                    // The discard runs without being awaited and draws no replacement.
                    master.StartCoroutine(CardDiscard(card, false));
                }
            }

            card.WasFreeCard = false;
        }
    }

    public void FadeOutEnlargedCard()
    {
        foreach(Card card in cards)
        {
            if(card.Enlarged)
            {
                master.StartCoroutine(card.FadeOutCard());
            }
        }
    }

    /// <summary>
    /// These four wrappers expose the private remove and discard coroutines. Each returns the inner
    /// enumerator without starting it, so the caller must start it.
    /// </summary>
    public IEnumerator CardIsRemoved(Card card, bool drawNewCard)
    {
        return RemoveCard(card, drawNewCard);
    }

    public IEnumerator CardToDiscard(Card card, bool drawNewCard)
    {
        return CardDiscard(card, drawNewCard);
    }

    public IEnumerator RemoveLastPlayedCard(Card card, bool drawNewCard)
    {
        return RemoveCard(card, drawNewCard);
    }

    public IEnumerator DiscardLastPlayedCard(Card card, bool drawNewCard)
    {
        return CardDiscard(card, drawNewCard);
    }

    /// <summary>
    /// Same search as GetSelectedCard.
    /// </summary>
    public Card PlayingCard()
    {
        foreach (Card card in cards)
        {
            if (card.Selected)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds the current emperor's starting cards to whatever is already in the list.
    /// </summary>
    public void LoadInitialCards()
    {
        foreach(var cardType in EmperorManager.Instance().current.StartingDeck())
        {
            AddCard(cardType);
        }
    }

    /// <summary>
    /// Puts every card back into the deck pile at once, whatever pile it was in.
    /// </summary>
    public void PutAllCardsInDeck()
    {
        foreach (Card card in cards)
        {
            card.PutIntoCardPileInstantly();
        }
    }

    /// <summary>
    /// First tops up the pending count by one per empty slot until it reaches maximum. Then it
    /// walks the slots: occupied cards get their playable state and position refreshed, and empty
    /// slots draw while draws remain. Example: maximum 4, 1 pending and slots 1 and 3 empty gives 3
    /// pending; slots 1 and 3 are filled, leaving 1. Passing the current pending count as maximum
    /// adds nothing.
    /// </summary>
    public IEnumerator DrawCardsToFillHand(int maximum)
    {
        for (var handIndex = 0; handIndex < 4 && cardsStillToDraw < maximum; ++handIndex)
        {
            if(GetCardInHand(handIndex) == null)
            {
                ++cardsStillToDraw;
            }
        }

        for (var handIndex = 0; handIndex < 4; ++handIndex)
        {
            var card = GetCardInHand(handIndex);

            if (card != null)
            {
                card.ChangePlayableStatus(combatState.CanPlayCardType(card.CardType, true, false));

                master.StartCoroutine(card.UpdateHandPosition());
                yield return new WaitForSeconds(.1f);
            }
            else if (cardsStillToDraw > 0)
            {
                // The draw is counted off before drawing, so an empty deck and discard still use
                // it up.
                --cardsStillToDraw;
                yield return master.StartCoroutine(DrawCardAtIndex(handIndex));
            }
        }
    }

    /// <summary>
    /// When no card is left, the slot simply stays empty.
    /// </summary>
    public IEnumerator DrawCardAtIndex(int handIndex)
    {
        var card = GetCardToDraw();
        if (card != null)
        {
            DrawCard(card, handIndex, combatState.CanPlayCardType(card.CardType, true, false));
            yield return new WaitForSeconds(.1f);
        }
    }

    private IEnumerator DrawCardAtIndex(Card card, int handIndex)
    {
        if (card != null)
        {
            DrawCard(card, handIndex, combatState.CanPlayCardType(card.CardType, true, false));
            yield return new WaitForSeconds(.1f);
        }
    }

    /// <summary>
    /// Returns only discarded cards to the deck pile.
    /// </summary>
    private void MoveDiscardedCardsToPile()
    {
        foreach (Card card in cards)
        {
            if (card.Discarded)
            {
                card.PutIntoCardPileInstantly();
            }
        }
    }

    /// <summary>
    /// Rebuilds a saved hand. Each slot gets the first in-hand card recorded for it, pending draws
    /// follow, and a saved free card is offered last, with the other cards unclickable until it is
    /// resolved.
    /// </summary>
    public IEnumerator DrawSavedCardsToHand()
    {
        var freeCard = cards.Find(c => c.WasFreeCard);
        if (freeCard != null)
        {
            DisableVisibleCards();
        }

        for (var handIndex = 0; handIndex < 4; ++handIndex)
        {
            Card card = null;
            for (var i = 0; i < cards.Count; ++i)
            {
                var candidateCard = cards[i];
                if (candidateCard.InHand && candidateCard.HandIndex == handIndex)
                {
                    card = candidateCard;
                    break;
                }
            }

            // The free card is left out here, because it re-enters through the free-card flow
            // below.
            if (card != null && !card.WasFreeCard)
            {
                DrawCard(card, handIndex, combatState.CanPlayCardType(card.CardType, true, false));
                yield return new WaitForSeconds(.15f);
            }
        }

        if (cardsStillToDraw > 0)
        {
            yield return master.StartCoroutine(DrawCardsToFillHand(cardsStillToDraw));
        }

        if (freeCard != null)
        {
            yield return master.StartCoroutine(DrawFreeEnlargedCard(freeCard, freeCard.HandIndex));
            EnableVisibleCards();
        }
    }

    /// <summary>
    /// Replaces the hand. It marks every hand card first, discards them in a staggered sequence
    /// without waiting, then starts four draws 0.05 seconds apart, each using one pending draw.
    /// </summary>
    public IEnumerator Draw4NewCards()
    {
        cardsStillToDraw = 4;

        for(var handIndex = 0; handIndex < 4; ++handIndex)
        {
            Card card = GetCardInHand(handIndex);
            if(card != null)
            {
                card.WillBeDiscarded();
            }
        }

        // Now, discard for real
        for(var handIndex = 0; handIndex < 4; ++handIndex)
        {
            Card card = GetCardInHand(handIndex);
            if(card != null)
            {
                master.StartCoroutine(CardDiscard(card, false));
                yield return new WaitForSeconds(.05f);
            }
        }

        // Now, Draw
        for(var handIndex = 0; handIndex < 4; ++handIndex)
        {
            --cardsStillToDraw;
            master.StartCoroutine(DrawCardAtIndex(handIndex));
            yield return new WaitForSeconds(.05f);
        }
    }
    
    public void DisableVisibleCards()
    {
        foreach (Card card in cards)
        {
            card.UpdateShowAsClickable(false);
        }
    }

    public void EnableVisibleCards()
    {
        foreach (Card card in cards)
        {
            card.UpdateShowAsClickable(true);
        }
    }

    /// <summary>
    /// Returns only the cards for which UpdateShowAsClickable returned true, so a caller can later
    /// hide just those with ChangeVisibleCards.
    /// </summary>
    public List<Card> EnableVisibleCardsAndReturnChanged()
    {
        var changedCards = new List<Card>();
        foreach(Card card in cards)
        {
            if(card.UpdateShowAsClickable(true))
            {
                changedCards.Add(card);
            }
        }

        return changedCards;
    }

    public void ChangeVisibleCards(bool visibile, List<Card> cardsToChange)
    {
        foreach(Card card in cardsToChange)
        {
            card.UpdateShowAsClickable(visibile);
        }
    }

    /// <summary>
    /// Sets the status on the given cards and restarts their move to the hand position.
    /// </summary>
    public void ChangePlayableCards(bool playable, List<Card> cardsToChange)
    {
        foreach (Card card in cardsToChange)
        {
            card.ChangePlayableStatus(playable);
            master.StartCoroutine(card.UpdateHandPosition());
        }
    }

    public void TogglePlayableCards(List<Card> cardsToChange)
    {
        foreach (Card card in cardsToChange)
        {
            card.TogglePlayableStatus();
            master.StartCoroutine(card.UpdateHandPosition());
        }
    }

    /// <summary>
    /// Applies the predicate to every card with a slot index and restarts the hand move for each
    /// card whose status changed. It returns those cards so the caller can revert them with
    /// TogglePlayableCards.
    /// </summary>
    public List<Card> UpdatePlayableCards(Predicate<Card> playable)
    {
        var changedCards = new List<Card>();

        foreach(Card card in cards)
        {
            if(card.HandIndex >= 0)
            {
                if(card.ChangePlayableStatus(playable(card)))
                {
                    master.StartCoroutine(card.UpdateHandPosition());
                    changedCards.Add(card);
                }
            }
        }

        return changedCards;
    }

    /// <summary>
    /// Both restore helpers return the card's enumerator unstarted; the caller runs it.
    /// </summary>
    public IEnumerator RestorePlayedCardInHand(Card card)
    {
        return card.FadeInAtHandLocation();
    }

    public IEnumerator RestorePlayedCardEnlarged(Card card)
    {
        return card.FadeInEnlarged();
    }

    /// <summary>
    /// True while the short post-removal hold is active or any card reports that it is moving.
    /// </summary>
    public bool CardsAreMoving()
    {
        if (cardsMoving)
        {
            return true;
        }

        foreach(Card card in cards)
        {
            if(card.Moving)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only while a pick is requested, the list exists, fewer cards than the target are
    /// picked, and the hand is not empty.
    /// </summary>
    public bool SelectCardsModeActive()
    {
        return selectCardsMode && selectedCards != null && selectedCards.Count < selectCardsCount && CardsInHand() > 0;
    }

    /// <summary>
    /// Starts or ends a card-picking request; a positive count with a list turns it on, and
    /// anything else turns it off. Turning it off shrinks the enlarged card and hides Done. Turning
    /// it on shows Done with the zero-pick text when a text builder is given.
    /// </summary>
    public void SetSelectCardsMode(int cardsToPick, Predicate<Card> canPickCard, List<Card> pickedCards, string selectButtonText, Func<int, string> selectLessCardsText, bool selectedCardsAreRemoved)
    {
        this.selectLessCardsText = selectLessCardsText;
        this.selectedCardsAreRemoved = selectedCardsAreRemoved;
        var previousMode = selectCardsMode;
        selectCardsCount = cardsToPick;
        selectedCards = pickedCards;
        selectCardsMode = selectCardsCount > 0 && pickedCards != null;

        selectCardsBtn.Fade(selectCardsMode && CardEnlarged);
        this.selectCardCondition = canPickCard;

        this.selectCardsBtn.text.text = selectButtonText;
        if(previousMode && !selectCardsMode)
        {
            foreach(var card in cards)
            {
                if (card.Enlarged)
                {
                    master.StartCoroutine(card.ShrinkCardToHand());
                    DisableActionBtns();
                    break;
                }
            }

            this.selectCardsDoneBtn.Fade(false);
        }
        else if(selectCardsMode && !previousMode && this.selectLessCardsText != null)
        {
            this.selectCardsDoneBtn.text.text = this.selectLessCardsText(0);
            this.selectCardsDoneBtn.Fade(true);
        }
    }

    /// <summary>
    /// The back button fades in either way, and Done is hidden while a card is enlarged.
    /// </summary>
    private void EnableActionButtons()
    {
        if (!SelectCardsModeActive())
        {
            master.FadeButton(playBtn, true);
            master.FadeText(actionLbl, true);
            master.FadeSprite(cardIcon_Action, true, 0f);
            master.FadeButton(discardBtn, true);
            master.FadeSprite(cardIcon_Redraw, true, 0f);
            master.FadeText(redrawLbl, true);
            master.FadeSprite(cardIcon_PositiveRedraw, true, 0f);
            master.FadeText(positiveRedrawLbl, true);
        }

        master.FadeButton(backBtn, true);
        selectCardsDoneBtn.Fade(false);
    }

    /// <summary>
    /// Fades out only the controls that are visible, then hides select, and shows Done again while
    /// a pick is still open. It needs the buttons built by InitDeck.
    /// </summary>
    public void DisableActionBtns()
    {
        if (!playBtn.hidden)
        {
            master.FadeSprite(cardIcon_Action, false, 0f);
            master.FadeText(actionLbl, false);
            master.FadeButton(playBtn, false);
        }

        if(!cardIcon_PositiveRedraw.hidden)
        {
            master.FadeSprite(cardIcon_PositiveRedraw, false, 0f);
            master.FadeText(positiveRedrawLbl, false);
        }

        master.FadeButton(backBtn, false);

        if(!discardBtn.hidden)
        {
            master.FadeButton(discardBtn, false);
            master.FadeText(redrawLbl, false);
            master.FadeSprite(cardIcon_Redraw, false, 0f);
        }

        this.selectCardsBtn.Fade(false);

        if (SelectCardsModeActive() && this.selectLessCardsText != null)
        {
            this.selectCardsDoneBtn.Fade(true);
        }
        
    }

    /// <summary>
    /// Every slot change goes through here, so passive cards are re-evaluated.
    /// </summary>
    private void SetCardInHand(int handIndex, Card card)
    {
        cardsInHand[handIndex] = card;

        UpdatePassiveAbilityEnabled();
    }

    /// <summary>
    /// Returns null for an empty slot, or for a cached card that is no longer in the hand at this
    /// index.
    /// </summary>
    public Card GetCardInHand(int handIndex)
    {
        var inHand = cardsInHand[handIndex];
        if (inHand != null)
        {
            if (!inHand.InHand || inHand.HandIndex != handIndex)
            {
                return null;
            }
        }

        return inHand;
    }

    private void DrawCard(int nextCardIndex, int handIndex, bool canBePlayed)
    {
        DrawCard(cards[nextCardIndex], handIndex, canBePlayed);
    }

    /// <summary>
    /// For each passive card in the hand, turns its passive off if another slot holds a card of the
    /// same type that reports its passive enabled, and on otherwise; the scan stops at the first
    /// such card. With two Grit cards in slots 0 and 2 and slot 2 enabled, slot 0 is turned off.
    /// </summary>
    private void UpdatePassiveAbilityEnabled()
    {
        for(var handIndex = 0; handIndex < 4; ++handIndex)
        {
            var card = GetCardInHand(handIndex);
            if(card != null && card.HasPassiveEffect)
            {
                // if not the first card of same type, then disable.
                var activePassiveAbilityFound = true;
                for(var i = 0; i < 4 && activePassiveAbilityFound; ++i)
                {
                    if(i != handIndex)
                    {
                        var otherCard = GetCardInHand(i);
                        if(otherCard != null && card.CardType == otherCard.CardType)
                        {
                            activePassiveAbilityFound = !otherCard.GetPassiveEnabledStatus();
                        }
                    }
                }

                card.ChangePassiveEnabledStatus(activePassiveAbilityFound);
            }
        }
    }

    /// <summary>
    /// Spawns the card just past the left edge of the screen on layer 10 and starts its move to the
    /// slot. It registers the card in the slot at once, before the move finishes.
    /// </summary>
    private void DrawCard(Card card, int handIndex, bool canBePlayed)
    {
        var spawnPosition = new Vector3((1600 - deckCamera.transform.position.x) * Screen.width / 768f + deckCamera.transform.position.x, TuningParameters.CARD_HEIGHT, -40);
        card.CreateGameObject(spawnPosition, true);
        card.go.layer = 10;
        card.go.transform.GetChild(0).gameObject.layer = 10; //card back

        var targetHandPosition = handLocations[handIndex];
        master.StartCoroutine(card.MoveFromPileToHand(canBePlayed, 6, handIndex, targetHandPosition + playableHandOffset, targetHandPosition));
        SetCardInHand(handIndex, card);
    }

    /// <summary>
    /// Fills the list from the save, or from the current emperor's starting deck if there is no
    /// save, and restores the saved spoils.
    /// </summary>
    private void LoadCards()
    {
        Card[] savedCards = Profile.LoadCards();

        if (savedCards != null)
        {
            for(var i = 0; i < savedCards.Length; ++i)
            {
                AddCard(savedCards[i]);
            }
        }
        else
        {
            LoadInitialCards();
        }

        spoilsCards.Clear();
        var savedSpoils = Profile.LoadSpoilsCards();
        if (savedSpoils != null)
        {
            spoilsCards.AddRange(savedSpoils);
        }
    }

    /// <summary>
    /// Removes a card from play: an enlarged card shrinks away first, and any other card vanishes
    /// at once. The card then leaves the list, and a replacement is drawn into its former slot when
    /// asked.
    /// </summary>
    private IEnumerator RemoveCard(Card card, bool drawNewCard)
    {
        var handIndex = card.HandIndex;

        if (card.Enlarged)
        {
            EnlargedCardHand = -1;

            yield return master.StartCoroutine(card.ShrinkCardToRemoveIt());
        }
        else
        {
            card.RemoveInstantly();
        }

        cards.Remove(card);
        // With HandIndex set to -1, GetCardInHand treats the old slot entry as empty even though
        // the cache still holds the card.
        card.HandIndex = -1;

        cardsMoving = true;
        yield return new WaitForSeconds(.05f);
        cardsMoving = false;

        if (handIndex >= 0 && drawNewCard)
        {
            yield return master.StartCoroutine(DrawCardAtIndex(handIndex));
        }
    }

    private IEnumerator CardDiscard(int cardIndex, bool drawNewCard)
    {
        return CardDiscard(this.cards[cardIndex], drawNewCard);
    }

    /// <summary>
    /// Clears the slot only if it still holds this card, so a newer card placed there is kept.
    /// Visible cards animate to the discard pile and hidden ones move at once; a replacement is
    /// drawn if requested.
    /// </summary>
    private IEnumerator CardDiscard(Card card, bool drawNewCard)
    {
        var handIndex = card.HandIndex;

        if(handIndex >= 0 && this.GetCardInHand(handIndex) == card)
        {
            this.SetCardInHand(handIndex, null);
        }

        if(card.Visible)
        {
            EnlargedCardHand = -1;

            yield return master.StartCoroutine(card.ShrinkCardToDiscard());
        }
        else
        {
            card.PutIntoDiscardInstantly();
        }

        this.cardsMoving = true;
        yield return new WaitForSeconds(.05f);
        this.cardsMoving = false;

        if (handIndex >= 0 && drawNewCard)
        {
            yield return master.StartCoroutine(DrawCardAtIndex(handIndex));
        }
    }

    /// <summary>
    /// Same reservoir sampling as GetCardToDraw, over the deck pile; returns -1 when the pile is
    /// empty.
    /// </summary>
    private int RandomAvailableCardIndex()
    {
        var found = -1;
        var countFound = 0;
        for (var i = 0; i < cards.Count; ++i)
        {
            var candy = cards[i];
            var isInDeck = candy.InDeckPile;

            if (isInDeck)
            {
                ++countFound;
                if (UnityEngine.Random.Range(0, countFound) == 0)
                {
                    found = i;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Picks a uniformly random card from the deck pile. If the pile is empty, every discarded card
    /// goes back to it and one of those is picked. Returns null when both are empty.
    /// </summary>
    private Card GetCardToDraw()
    {
        Card candidate = null;
        var found = 0;

        foreach (Card card in cards)
        {
            var isInDeck = card.InDeckPile;
            if (isInDeck)
            {
                ++found;
                if (UnityEngine.Random.Range(0, found) == 0)
                {
                    candidate = card;
                }
            }
        }

        // this is flag for a shuffle
        if (candidate == null)
        {
            // The found counter is still 0 here, so the sampling over the discards starts fresh.
            foreach (Card card in cards)
            {
                var isInDiscard = card.Discarded;
                if (isInDiscard)
                {
                    card.PutIntoCardPileInstantly();
                    ++found;
                    if (UnityEngine.Random.Range(0, found) == 0)
                    {
                        candidate = card;
                    }
                }
            }
        }

        return candidate;
    }

    /// <summary>
    /// Toggles the card in each in-progress move list, adding it if absent and removing it if
    /// present.
    /// </summary>
    private void OnCardWrap(Card card)
    {
        foreach (var list in movingCardsInstances)
        {
            if (list.Contains(card))
            {
                list.Remove(card);
            }
            else
            {
                list.Add(card);
            }
        }
    }

    /// <summary>
    /// Trashes a card in the scroll view: it flies up at three screen heights per second while its
    /// neighbours close the gap by one offset over about a third of a second. It is then removed
    /// and the deck saved. Cards to its left shift right; if none are left of it, the cards to its
    /// right shift left.
    /// </summary>
    public IEnumerator MoveCardUpAndDestroy(int index)
    {
        Card card = cards[index];
        card.isBeingTrashed = true;
        var cardsToMove = new List<Card>();
        movingCardsInstances.Add(cardsToMove);
        var cardX = card.go.transform.position.x;

        for (var i = 0; i < cards.Count; ++i)
        {
            var currentCard = cards[i];
            if (card != currentCard && currentCard.go != null)
            {
                // Cards already being trashed are left out, so two overlapping trashes do not move
                // the same card twice.
                if (currentCard.go.transform.position.x < cardX && !currentCard.isBeingTrashed)
                {
                    cardsToMove.Add(currentCard);
                }
            }
        }

        var moveLeft = cardsToMove.Count == 0;
        if (moveLeft)
        {
            for (var i = 0; i < cards.Count; ++i)
            {
                var currentCard = cards[i];
                if (card != currentCard && currentCard.go != null)
                {
                    if (currentCard.go.transform.position.x > cardX && !currentCard.isBeingTrashed)
                    {
                        cardsToMove.Add(currentCard);
                    }
                }
            }
            cardsOnLeftOffset += cardsXOffset;
        }
        else
        {
            cardsOnRightOffset += cardsXOffset;
        }

        // tween state tracking
        float t = 0f;
        float oldRelativePos = 0;
        while (t < 1)
        {
            yield return null;
            // Progress advances three units per second and is clamped at 1, so the loop ends after
            // about a third of a second.
            t += Time.deltaTime * 3;
            t = Mathf.Clamp01(t);
            // The easing value gives the distance covered so far. Only the change since the last
            // frame is applied, so the neighbours move exactly one offset in total.
            var newRelativePos = Easing.Sinusoidal.easeInOut(t) * cardsXOffset;

            var deltaPos = newRelativePos - oldRelativePos;
            if (moveLeft)
            {
                cardsOnRightOffset -= deltaPos;
            }
            else
            {
                cardsOnLeftOffset -= deltaPos;
            }

            Vector3 movePos = new Vector3((moveLeft) ? -1 : 1, 0, 0) * deltaPos;
            for (var i = 0; i < cardsToMove.Count; ++i)
            {
                Card cardToMove = cardsToMove[i];
                if (cardToMove.go != null)
                {
                    cardToMove.go.transform.position += movePos;
                }
            }

            if (card.go != null)
            {
                card.go.transform.position += new Vector3(0, 1, 0) * Time.deltaTime * (Screen.height * 3);
            }

            oldRelativePos = newRelativePos;
        }

        // The public overload destroys the card's objects and saves the deck.
        RemoveCard(card);
    }

    /// <summary>
    /// Refills an empty deck pile from the discard pile; Update calls it every combat frame.
    /// </summary>
    private void ShiftDiscardToDeck()
    {
        if (CardsInDeck() == 0)
        {
            foreach (Card card in cards)
            {
                if (card.Discarded)
                {
                    card.PutIntoCardPileInstantly();
                }
            }
        }
    }
}
