using RainMeadow;

namespace Test_Meadow_Gamemode;

public class RatData : OnlineEntity.EntityData
{
    public override EntityDataState MakeState(OnlineEntity entity, OnlineResource inResource)
    {
        return new State(this);
    }

    public bool outOfSSAI = false;

    private class State : EntityDataState
    {
        /// <summary>
        /// Carries outOfSSAI despite its name; true means outside the chamber.
        /// </summary>
        [OnlineField]
        public bool inSSAI;

        public State() { }

        public State(RatData ratData)
        {
            inSSAI = ratData.outOfSSAI;
        }

        public override System.Type GetDataType() => typeof(RatData);

        public override void ReadTo(OnlineEntity.EntityData entityData, OnlineEntity onlineEntity)
        {
            RatData ratData = (RatData)entityData;
            ratData.outOfSSAI = inSSAI;
        }
    }
}
