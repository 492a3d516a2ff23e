/*
 * Tests whether the front player's current selection matches a target type. It reads
 * SelectionController.FrontPlayer instead of the passed context.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptConditionIsSelectedType : IGameScriptCondition
    {
        public ActionTarget.Type Type;

        public void Initialize(GameScriptTrigger trigger)
        {
            // Empty
        }

        public bool Evaluate(ref GameScriptContext context)
        {
            var selectedObj = SelectionController.FrontPlayer.SelectedObject;
            switch (Type)
            {
                case ActionTarget.Type.Card: return selectedObj is Card;
                case ActionTarget.Type.Creature: return selectedObj is Creature;
                case ActionTarget.Type.Lane: return selectedObj is Lane;
                case ActionTarget.Type.LaneEnchantment: return selectedObj is LaneEnchantment;
                // None is true only when nothing is selected.
                case ActionTarget.Type.None: return selectedObj == null;
                case ActionTarget.Type.Player: return selectedObj is Player;
                case ActionTarget.Type.PlayerModifier: return selectedObj is PlayerModifier;
                case ActionTarget.Type.PlayerModifierSlot: return selectedObj is PlayerModifierSlot;
                // Brand, Path and Power need both the right object class and a matching
                // CardData.type.
                case ActionTarget.Type.Brand: {
                    var modifier = selectedObj as PlayerModifier;
                    return modifier != null && modifier.CardData.type == CardType.Brand;
                }
                case ActionTarget.Type.Path: {
                    var path = selectedObj as PathObject;
                    return path != null && path.CardData.type == CardType.Path;
                }
                case ActionTarget.Type.Power: {
                    var power = selectedObj as PowerObject;
                    return power != null && power.CardData.type == CardType.Power;
                }
                case ActionTarget.Type.Library: return selectedObj is Library;
                case ActionTarget.Type.Graveyard: return selectedObj is Graveyard;
            }
            // Enum values not listed above always evaluate to false.
            return false;
        }
    }
}
