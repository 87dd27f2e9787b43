/*
 * Per-entity data carrying one flag, outOfSSAI. MakeState copies it into a State for sending, and
 * ReadTo writes a received value back into the local RatData.
 */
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
        [OnlineField]
        public bool outOfSSAI;

        public State() { }

        public State(RatData ratData)
        {
            outOfSSAI = ratData.outOfSSAI;
        }

        public override System.Type GetDataType() => typeof(RatData);

        public override void ReadTo(OnlineEntity.EntityData entityData, OnlineEntity onlineEntity)
        {
            RatData ratData = (RatData)entityData;
            ratData.outOfSSAI = outOfSSAI;
        }
    }
}
