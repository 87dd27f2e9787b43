/*
 * Story mode in which every avatar is a White slugcat with red eyes, a near-black body and the
 * nickname "RAT", starting in the White campaign. On each lobby tick the owner enrols every
 * avatar's player into data.rats through AddRat. It then counts the rats whose client RatData
 * reports outOfSSAI and sends a changed count to the other players. The lobby data is attached
 * when the lobby resource becomes available. The same ratData instance is attached to both the
 * client settings and the avatar.
 */
using RainMeadow;
using RWCustom;
using System.Collections.Generic;
using System.Linq;

namespace Test_Meadow_Gamemode;

public class RatGameMode : StoryGameMode
{
    public RatLobbyData data;
    public RatData ratData;

    public RatGameMode(Lobby lobby) : base(lobby)
    {
        ratData = new();

        avatarSettings.eyeColor = UnityEngine.Color.red;
        avatarSettings.bodyColor = new UnityEngine.Color(0.01f, 0.01f, 0.01f);
        avatarSettings.playingAs = SlugcatStats.Name.White;
        avatarSettings.nickname = "RAT";
        currentCampaign = SlugcatStats.Name.White;
    }

    public override void LobbyTick(uint tick)
    {
        base.LobbyTick(tick);
        if (lobby.isOwner)
        {
            ushort count = 0;
            for (int i = 0; i < lobby.playerAvatars.Count; i++)
            {
                if (!data.rats.Contains(lobby.playerAvatars[i].Key))
                {
                    bool pending = false;
                    // An AddRat already queued for this player blocks a second one, so the RPC is
                    // not sent again every tick while the lobby has not yet updated.
                    foreach (var item in OnlineManager.lobby.owner.OutgoingEvents)
                    {
                        if (item is RPCEvent rpc && rpc.IsIdentical(FenvilinRATMain.AddRat, lobby.playerAvatars[i].Key))
                        {
                            pending = true;
                            break;
                        }
                    }
                    if (!pending)
                        OnlineManager.lobby.owner.InvokeRPC(FenvilinRATMain.AddRat, lobby.playerAvatars[i].Key);
                }
            }
            for (int i = 0; i < data.rats.Count; i++)
            {
                // A rat counts only if its client settings carry RatData with outOfSSAI set;
                // missing data counts as contained. Example: three rats, two of them outside
                // SS_AI, gives a count of 2.
                if (lobby.clientSettings[data.rats[i]].TryGetData<RatData>(out var rd) && rd.outOfSSAI)
                {
                    count++;
                }
            }
            if (data.containmentBreach != count)
            {
                // The owner stores the count locally, then sends it by RPC to every other player.
                // The owner is skipped through isMe.
                data.containmentBreach = count;
                for (int i = 0; i < lobby.playerAvatars.Count; i++)
                {
                    if (!lobby.playerAvatars[i].Key.isMe)
                        lobby.playerAvatars[i].Key.InvokeRPC(FenvilinRATMain.ChangeBreachAmount, count);
                }
            }
        }
    }

    public override ProcessManager.ProcessID MenuProcessId()
    {
        return FenvilinRATMain.RATMENU;
    }

    public override void ResourceAvailable(OnlineResource onlineResource)
    {
        base.ResourceAvailable(onlineResource);
        if (onlineResource is Lobby added)
        {
            data = added.AddData(new RatLobbyData());
        }
    }

    public override void AddClientData()
    {
        base.AddClientData();
        clientSettings.AddData(ratData);
    }

    public override void ConfigureAvatar(OnlineCreature onlineCreature)
    {
        base.ConfigureAvatar(onlineCreature);
        onlineCreature.AddData(ratData);
    }

    public override void PlayerLeftLobby(OnlinePlayer player)
    {
        base.PlayerLeftLobby(player);
        data.rats.Remove(player);
    }

    public override void GameShutDown(RainWorldGame game)
    {
        base.GameShutDown(game);
        // Only the owner resets the count and the rat list, then publishes the change with a new
        // lobby version.
        if (lobby.isOwner)
        {
            data.containmentBreach = 0;
            data.rats.Clear();
            lobby.NewVersion();
        }
    }
}
