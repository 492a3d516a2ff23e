/*
 * Classifies an FX entity's lane relative to its player's team side. Returns null for a missing
 * entity, for entity types other than creature, lane enchantment and lane, and for entities
 * without a lane.
 */
namespace BrisaTec.Ccg
{
    public static class FxLaneConstraintTypeFxns
    {
        public static FxLaneConstraintType? GetLaneConstraintType(this FxEntity fxEntity)
        {
            if (fxEntity == null || fxEntity.Entity == null)
            {
                return null;
            }
            IEntity entity = fxEntity.Entity.IEntity;
            ActionTarget.Type targetType = entity.ActionTargetType;
            if (targetType != ActionTarget.Type.Creature && 
                targetType != ActionTarget.Type.LaneEnchantment &&
                targetType != ActionTarget.Type.Lane)
            {
                return null;
            }
            int lane = entity.Lane;
            // A negative lane means the entity has left play; Verify reports it and the lane is
            // treated as unknown.
            if (!XDebug.Verify(lane >= 0, "GetLaneConstraintType: entity " + entity.Desc + " no longer in play"))
            {
                return null;
            }
            bool onFrontTeam = GameController.Instance.Players[entity.PlayerIdx].IsOnFrontTeam;
            bool isFarLane = lane == 0;
            bool isCloseLane = lane == GameController.Instance.SGame.LanesPerSide - 1;
            // With 3 lanes per side, lane 0 is Opponent for a front-team entity and Local for a
            // back-team one, lane 2 is the reverse, and lane 1 is Middle.
            return (FxLaneConstraintType)(
                onFrontTeam && isFarLane ? FxLaneConstraintType.Opponent :
                !onFrontTeam && isFarLane ? FxLaneConstraintType.Local : 
                onFrontTeam && isCloseLane ? FxLaneConstraintType.Local :
                !onFrontTeam && isCloseLane ? FxLaneConstraintType.Opponent :
                FxLaneConstraintType.Middle);
        }
    }
}
