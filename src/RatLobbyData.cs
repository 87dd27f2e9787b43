/*
 * Lobby-wide state: the rat players, the Lobotomy switch and the breach count. RatState copies
 * these for syncing and maps players to their in-lobby ids and back.
 */
using RainMeadow;
using System.Collections.Generic;
using System.Linq;

namespace Test_Meadow_Gamemode
{
    public class RatLobbyData : OnlineResource.ResourceData
    {
        public override ResourceDataState MakeState(OnlineResource resource)
        {
            return new RatState(this);
        }

        public List<OnlinePlayer> rats = new();
        public bool Lobotomy = false;
        public ushort containmentBreach = 0;

        private class RatState : ResourceDataState
        {
            [OnlineField]
            Generics.DynamicUnorderedUshorts rats;
            [OnlineField]
            public bool Lobotomy;
            [OnlineField]
            public ushort containmentBreach;

            public RatState() { }

            public RatState(RatLobbyData lobbyData)
            {
                // Players are sent as their ushort in-lobby ids, not as objects.
                rats = new(lobbyData.rats.Select(p => p.inLobbyId).ToList());
                Lobotomy = lobbyData.Lobotomy;
                containmentBreach = lobbyData.containmentBreach;
            }

            public override System.Type GetDataType() => typeof(RatLobbyData);

            public override void ReadTo(OnlineResource.ResourceData data, OnlineResource resource)
            {
                RatLobbyData lobbyData = (RatLobbyData)data;
                // Each id is looked up in the current lobby, and ids that no longer match a player
                // are dropped.
                lobbyData.rats = rats.list.Select(i => OnlineManager.lobby.PlayerFromId(i)).Where(p => p != null).ToList();
                lobbyData.Lobotomy = Lobotomy;
                lobbyData.containmentBreach = containmentBreach;
            }
        }
    }
}
