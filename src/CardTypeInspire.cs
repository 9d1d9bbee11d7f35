/*
 * Holds the static data for each card type, as private nested classes of CardManager that each
 * implement ICardTypeData. Each class returns a constant name, category, picture path, command
 * cost, redraw count and passive flag. CardManager keeps one instance of each in a table indexed
 * by Card.Type value, reads it through GetCardTypeData and builds cards from it with GetNewCard. A
 * negative ActionCost means the card grants command, which CardManager shows with a plus sign and
 * counts as command gained. Descriptions that embed a TuningParameters value are rebuilt on each
 * read, so they follow the current value.
 */
using System;

public partial class CardManager
{
    /// <summary>
    /// Blessing, in the Unique category, costs 1 command and awards no redraws. Its description
    /// embeds TuningParameters.INSPIRE_HEAL each time it is read.
    /// </summary>
    private class CardTypeInspire : ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Inspire; } }
        public string Name { get { return "Blessing"; } }
        public string Description { get { return "A unit gains " + TuningParameters.INSPIRE_HEAL + " extra hitpoints. This can bring them above their starting amount. A unit can only be blessed once per combat."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Unique; } }
        public string PicturePath { get { return "Card_Inspire"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Magical Bounty, a Unique card costing 1 command, with no redraws and an empty second
    /// description.
    /// </summary>
    private class CardTypeBounty : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Bounty; } }
        public string Name { get { return "Magical Bounty"; } }
        public string Description { get { return " "; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Unique; } }
        public string PicturePath { get { return "Card_Bounty"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Swift Action has a cost of -1, so Update labels it "+1" with the green icon and a free draw
    /// of it grants 1 command; it also awards 1 redraw, shown beside the action icon.
    /// </summary>
    private class CardTypeDoubleAction : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Double_Action; } }
        public string Name { get { return "Swift Action"; } }
        public string Description { get { return "Get +1 command and +1 redraw."; } }
        public string Description2 { get { return "This card costs no command."; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Double_Action"; } }
        public int ActionCost { get { return -1; } }
        public int RedrawsAwarded { get { return 1; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Improvisation, an Action card with no cost that awards 2 redraws. DrawFreeEnlargedCard never
    /// offers it for free play, in line with its description.
    /// </summary>
    private class CardTypeImprovisation : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Improvisation; } }
        public string Name { get { return "Improvisation"; } }
        public string Description { get { return "+2 Redraws. Also, draw a card. If it's a playable Spell or Tactical card, play it free or discard it. You cannot play Improvisation again this way. Costs no command."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Improvisation"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 2; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Cavalry Move, an Action card costing 1 command, with no redraws.
    /// </summary>
    private class CardTypeMountedMove : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Mounted_move; } }
        public string Name { get { return "Cavalry Move"; } }
        public string Description { get { return "Move a cavalry unit 2 steps in any direction except up or down."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Swap_Places"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Warrior Reposition costs 0, so Update hides the action icon and number when it is enlarged.
    /// </summary>
    private class CardTypeSoldierBackUp : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Soldier_Back_Up; } }
        public string Name { get { return "Warrior Reposition"; } }
        public string Description { get { return "Move a warrior back to the starting line at a position of your choice. This can push other units back. Costs no command."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Soldier_Advance"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// All Halt costs 0 and awards 2 redraws, so the green redraw icon takes the centre of the play
    /// button when it is enlarged.
    /// </summary>
    private class CardTypeAllRetreat : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.All_Retreat; } }
        public string Name { get { return "All Halt"; } }
        public string Description { get { return "Your units will skip the next movement phase. Also get +2 redraws. This card costs no command."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_All_Retreat"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 2; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Shift costs 1 command and awards no fixed redraws; the per-unit redraws in its text are not
    /// part of this table.
    /// </summary>
    private class CardTypeShift : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Shift; } }
        public string Name { get { return "Shift"; } }
        public string Description { get { return "Move all your units of one type up or down by 1 step. Gain +1 redraw per unit of this type."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Archer_Shift"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Archer Take Cover, an Action card costing 1 command, with no redraws.
    /// </summary>
    private class CardTypeArchersRetreat : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Archers_Retreat; } }
        public string Name { get { return "Archer Take Cover"; } }
        public string Description { get { return "Move one archer directly behind a cavalry or warrior. This can not push other units."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Archers_Retreat"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Tactics has a cost of -2, shown as "+2" and counted as 2 command gained when it is drawn for
    /// free.
    /// </summary>
    private class CardTypeTactics : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Tactics; } }
        public string Name { get { return "Tactics"; } }
        public string Description { get { return "Get +2 command. Also, keep the other cards in your hand until the end of your next turn. Cards will be drawn to fill up your hand. Costs no command."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Tactics"; } }
        public int ActionCost { get { return -2; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Protection, a Spell card costing 1 command. As a paid pick in the random-card scroll, Spell
    /// cards cost gems.
    /// </summary>
    private class CardTypeProtection : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Protection; } }
        public string Name { get { return "Protection"; } }
        public string Description { get { return "Select one of your units. It becomes invulnerable for 1 turn."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Protection"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Paralyze, a Spell card costing 1 command; its description reads
    /// TuningParameters.PARALYZE_DURATION on each access.
    /// </summary>
    private class CardTypeParalyze : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Paralyze; } }
        public string Name { get { return "Paralyze"; } }
        public string Description { get { return "Select an enemy unit. It cannot attack or move for " + TuningParameters.PARALYZE_DURATION + " turns. The unit will block other units behind it."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Paralyze"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Zap, a Spell card costing 1 command; its description embeds TuningParameters.ZAP_DAMAGE.
    /// </summary>
    private class CardTypeZap : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Zap; } }
        public string Name { get { return "Zap"; } }
        public string Description { get { return "Deal " + TuningParameters.ZAP_DAMAGE + " damage to 1 enemy unit and knock it back. This can push back other units behind the target."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Zap"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Purge, a Spell card costing 1 command with no redraws.
    /// </summary>
    private class CardTypeTrash : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Trash; } }
        public string Name { get { return "Purge"; } }
        public string Description { get { return "Allows you to purge up to 3 cards from your hand (they are destroyed). This card (Purge) is then removed from your deck."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Trash"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Resurrect, a Spell card costing 1 command with no redraws.
    /// </summary>
    private class CardTypeResurrect : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Resurrect; } }
        public string Name { get { return "Resurrect"; } }
        public string Description { get { return "Resurrect 1 fallen friendly with 2 hitpoints. This can push other units if the spot it died on is occupied."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Resurrect"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }


    /// <summary>
    /// Meteor, a Unique card costing 1 command; its description embeds
    /// TuningParameters.METEOR_DAMAGE.
    /// </summary>
    private class CardTypeMeteor : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Meteor; } }
        public string Name { get { return "Meteor"; } }
        public string Description { get { return "Select 1 unit. Deal " + TuningParameters.METEOR_DAMAGE + " damage to that unit and to four units around it, in a cross shape."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Unique; } }
        public string PicturePath { get { return "Card_Meteor"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Grit has its own category and no cost. HasPassiveEffect makes UpdatePassiveAbilityEnabled
    /// weigh it against other Grit cards in the hand, and picking one raises
    /// CombatState.gritCardsGained.
    /// </summary>
    private class CardTypeGrit : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Grit; } }
        public string Name { get { return "Grit"; } }
        public string Description { get { return "If you have at least one Grit card in your hand, your units take 1 less point of damage. This can prevent damage outright."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Grit; } }
        public string PicturePath { get { return "Card_Grit"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return true; } }
    }

    /// <summary>
    /// Valor has its own category and no cost. It is passive like Grit and is weighed against other
    /// Valor cards in the hand; picking one raises CombatState.valorCardsGained.
    /// </summary>
    private class CardTypeValor : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Valor; } }
        public string Name { get { return "Valor"; } }
        public string Description { get { return "If you have at least one Valor card in your hand, your units deal 1 point of bonus damage to enemy units."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Valor; } }
        public string PicturePath { get { return "Card_Valor"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return true; } }
    }

    /// <summary>
    /// Strife, in the Scar category with no cost. RemoveStrifeCard finds cards by this type to
    /// remove the last one in the list.
    /// </summary>
    private class CardTypeStrife : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Strife; } }
        public string Name { get { return "Strife"; } }
        public string Description { get { return "Cannot be played. You can remove this card by building Keeps or using the Purge spell card."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Scar; } }
        public string PicturePath { get { return "Card_Strife"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Move Friendly, an Action card costing 1 command, with no redraws.
    /// </summary>
    private class CardTypeMoveAny : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Move_Any; } }
        public string Name { get { return "Move Friendly"; } }
        public string Description { get { return "Move one of your units one step in a non-diagonal direction."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Move_Any"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Savage Blows, an Action card costing 1 command; its description embeds
    /// TuningParameters.SAVAGE_BLOWS_DURATION.
    /// </summary>
    private class CardTypeSavageBlows : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Savage_Blows; } }
        public string Name { get { return "Savage Blows"; } }
        public string Description { get { return "Your units will deal 1 point of bonus damage for " + TuningParameters.SAVAGE_BLOWS_DURATION + " turns."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Savage_Blows"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Copy costs 0 and awards 1 redraw, so when it is enlarged the play button shows only the
    /// green redraw icon, centred.
    /// </summary>
    private class CardTypeCopy : CardManager.ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Copy; } }
        public string Name { get { return "Copy"; } }
        public string Description { get { return "This card will permanently turn into another card in your hand. Can not copy unique cards. Also get +1 redraw."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Spell; } }
        public string PicturePath { get { return "Card_Copy"; } }
        public int ActionCost { get { return 0; } }
        public int RedrawsAwarded { get { return 1; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Swap Places is the last entry in CardManager's lookup table, at index 22.
    /// </summary>
    private class CardTypeSwapPlaces : ICardTypeData
    {
        public Card.Type CardType { get { return Card.Type.Swap_Places; } }
        public string Name { get { return "Swap Places"; } }
        public string Description { get { return "Select two of your units. They will swap places."; } }
        public string Description2 { get { return string.Empty; } }
        public Card.Category Category { get { return Card.Category.Action; } }
        public string PicturePath { get { return "Card_Mounted_Move"; } }
        public int ActionCost { get { return 1; } }
        public int RedrawsAwarded { get { return 0; } }
        public bool HasPassiveEffect { get { return false; } }
    }

    /// <summary>
    /// Contract for the per-type table. The lookup goes by table position and does not read
    /// CardType, so CardType and the entry's position must agree.
    /// </summary>
    public interface ICardTypeData
    {
        string Name { get; }
        Card.Category Category { get; }
        Card.Type CardType { get; }
        string Description { get; }
        string Description2 { get; }
        string PicturePath { get; }
        int ActionCost { get; }
        int RedrawsAwarded { get; }
        bool HasPassiveEffect { get; }
    }
}
