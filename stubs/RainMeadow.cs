// Stand-in for Rain Meadow: every peer of a local lobby runs in this one process with its own
// Lobby, game mode and Rain World, and a network step carries state and RPCs between them.
using System;
using System.Collections.Generic;
using System.Linq;
using Menu;
using UnityEngine;

namespace RainMeadow;

public class RPCMethodAttribute : Attribute
{
}

public class OnlineFieldAttribute : Attribute
{
}

public static class Generics
{
    public class DynamicUnorderedUshorts
    {
        public List<ushort> list;

        public DynamicUnorderedUshorts(List<ushort> list) => this.list = list;
    }
}

public class RPCEvent
{
    public Delegate handler;
    public object[] args;

    public bool IsIdentical(Delegate handler, params object[] args) => this.handler.Method == handler.Method && this.args.SequenceEqual(args);
}

public class OnlinePlayer
{
    public string id;
    public ushort inLobbyId;
    public Queue<object> OutgoingEvents = new();

    public bool isMe => this == OnlineManager.mePlayer;

    public void InvokeRPC(Delegate handler, params object[] args) => OutgoingEvents.Enqueue(new RPCEvent { handler = handler, args = args });
}

public class DataHolder<D> where D : class
{
    public List<D> data = new();

    public T AddData<T>(T data) where T : D
    {
        this.data.Add(data);
        return data;
    }

    public bool TryGetData<T>(out T data) where T : D
    {
        data = this.data.OfType<T>().FirstOrDefault();
        return data != null;
    }

    public D For(Type type) => data.Find(d => d.GetType() == type) ?? AddData((D)Activator.CreateInstance(type));
}

public class OnlineEntity : DataHolder<OnlineEntity.EntityData>
{
    public OnlinePlayer owner;

    public bool isMine => owner.isMe;

    public abstract class EntityData
    {
        public abstract EntityDataState MakeState(OnlineEntity entity, OnlineResource inResource);

        public abstract class EntityDataState
        {
            public abstract Type GetDataType();

            public abstract void ReadTo(EntityData entityData, OnlineEntity onlineEntity);
        }
    }
}

public class OnlineCreature : OnlineEntity
{
    public AbstractCreature abstractCreature = new();
}

public static class OnlineCreatureExtensions
{
    /// <summary>
    /// Only lobby avatars are searched here, whereas Rain Meadow resolves any online physical
    /// object through its own lookup.
    /// </summary>
    public static OnlineCreature GetOnlineObject(this AbstractCreature creature) => OnlineManager.lobby?.playerAvatars.Find(a => a.Value.abstractCreature == creature).Value;
}

public class OnlineResource : DataHolder<OnlineResource.ResourceData>
{
    public abstract class ResourceData
    {
        public abstract ResourceDataState MakeState(OnlineResource resource);

        public abstract class ResourceDataState
        {
            public abstract Type GetDataType();

            public abstract void ReadTo(ResourceData data, OnlineResource resource);
        }
    }
}

// One peer's view of the lobby; all peers see the same players and avatars.
public class Lobby : OnlineResource
{
    public OnlinePlayer owner, me;
    public ProcessManager manager;
    public OnlineGameMode gameMode;
    public OnlineCreature avatar;
    public Dictionary<OnlinePlayer, OnlineEntity> clientSettings = new();

    public bool isOwner => owner.isMe;

    public List<KeyValuePair<OnlinePlayer, OnlineCreature>> playerAvatars => OnlineManager.lobbies.Select(l => new KeyValuePair<OnlinePlayer, OnlineCreature>(l.me, l.avatar)).ToList();

    public OnlinePlayer PlayerFromId(ushort id) => OnlineManager.lobbies.Find(l => l.me.inLobbyId == id)?.me;

    // Each network step sends the whole state.
    public void NewVersion() { }

    public void Enter()
    {
        OnlineManager.lobby = this;
        OnlineManager.mePlayer = me;
    }

    public void Leave()
    {
        OnlineManager.lobbies.Remove(this);
        foreach (var lobby in OnlineManager.lobbies)
        {
            lobby.Enter();
            lobby.gameMode.PlayerLeftLobby(me);
        }
    }
}

public class SlugcatCustomization
{
    public Color eyeColor, bodyColor;
    public SlugcatStats.Name playingAs;
    public string nickname;
}

public class OnlineGameMode
{
    public class OnlineGameModeType : ExtEnum<OnlineGameModeType>
    {
        public OnlineGameModeType(string value, bool register = false) : base(value, register) { }
    }

    public static Dictionary<OnlineGameModeType, Type> gameModes = new();
    public static Dictionary<OnlineGameModeType, string> descriptions = new();

    public static void RegisterType(OnlineGameModeType type, Type gameMode, string description)
    {
        gameModes[type] = gameMode;
        descriptions[type] = description;
    }

    public Lobby lobby;
    public OnlineEntity clientSettings;
    public SlugcatCustomization avatarSettings = new();
    public bool isInGame;

    public OnlineGameMode(Lobby lobby) => this.lobby = lobby;

    public virtual void LobbyTick(uint tick) { }

    public virtual ProcessManager.ProcessID MenuProcessId() => null;

    public virtual void ResourceAvailable(OnlineResource onlineResource) { }

    public virtual void AddClientData() { }

    public virtual void ConfigureAvatar(OnlineCreature onlineCreature) { }

    public virtual void PlayerLeftLobby(OnlinePlayer player) { }

    public virtual void GameShutDown(RainWorldGame game) { }
}

public class StoryGameMode : OnlineGameMode
{
    public SlugcatStats.Name currentCampaign;

    public StoryGameMode(Lobby lobby) : base(lobby) { }
}

public static class LocalMatchmakingManager
{
    public static string localGameMode;
    private static ushort lastId;

    // The first peer to join hosts and owns the lobby.
    public static Lobby JoinLobby(string name, ProcessManager manager)
    {
        var me = new OnlinePlayer { id = name, inLobbyId = ++lastId };
        var lobby = new Lobby { me = me, manager = manager, owner = OnlineManager.lobbies.FirstOrDefault()?.owner ?? me, avatar = new() { owner = me } };
        foreach (var other in OnlineManager.lobbies)
        {
            other.clientSettings[me] = new();
            lobby.clientSettings[other.me] = new();
        }
        OnlineManager.lobbies.Add(lobby);
        lobby.Enter();
        var mode = lobby.gameMode = (OnlineGameMode)Activator.CreateInstance(OnlineGameMode.gameModes.First(m => m.Key.value == localGameMode).Value, lobby);
        lobby.clientSettings[me] = mode.clientSettings = new() { owner = me };
        mode.ResourceAvailable(lobby);
        mode.AddClientData();
        mode.ConfigureAvatar(lobby.avatar);
        manager.RequestMainProcessSwitch(mode.MenuProcessId());
        return lobby;
    }
}

public static class OnlineManager
{
    public static Lobby lobby;
    public static OnlinePlayer mePlayer;
    public static List<Lobby> lobbies = new();
    private static uint tick;

    // Each lobby tick, then the network step: the state first, then the RPCs on their targets.
    public static void Tick()
    {
        tick++;
        foreach (var l in lobbies)
        {
            l.Enter();
            l.gameMode.LobbyTick(tick);
        }
        var host = lobbies.Find(l => l.owner == l.me);
        host?.Enter();
        var lobbyStates = host?.data.Select(d => d.MakeState(host)).ToList();
        foreach (var from in lobbies)
        {
            from.Enter();
            var settings = from.gameMode.clientSettings;
            var states = settings.data.Select(d => d.MakeState(settings, from)).ToList();
            foreach (var to in lobbies.Where(l => l != from))
            {
                to.Enter();
                var replica = to.clientSettings[from.me];
                foreach (var state in states) state.ReadTo(replica.For(state.GetDataType()), replica);
                if (from == host)
                {
                    foreach (var state in lobbyStates) state.ReadTo(to.For(state.GetDataType()), to);
                }
            }
        }
        foreach (var l in lobbies)
        {
            l.gameMode.isInGame = host?.manager.currentMainLoop is RainWorldGame;
            while (l.me.OutgoingEvents.Count > 0)
            {
                var rpc = (RPCEvent)l.me.OutgoingEvents.Dequeue();
                l.Enter();
                rpc.handler.DynamicInvoke(new object[] { rpc }.Concat(rpc.args).ToArray());
            }
        }
    }
}

public class CustomLobbyMenu : Menu.Menu
{
    public MenuObject tabWrapper = new();

    public CustomLobbyMenu(ProcessManager manager, ProcessManager.ProcessID ID) : base(manager, ID) { }
}

public class SimplerButton : MenuObject
{
    public ButtonBehavior buttonBehav = new();
    public event Action<SimplerButton> OnClick;

    /// <summary>
    /// Position, size and description are ignored and only the label is built, whereas Rain
    /// Meadow's button is placed at pos with the given size.
    /// </summary>
    public SimplerButton(Menu.Menu menu, MenuObject owner, string displayText, Vector2 pos, Vector2 size, string description = "") => subObjects.Add(new MenuLabel { label = new(RWCustom.Custom.GetDisplayFont(), displayText) });

    public void Clicked()
    {
        if (!buttonBehav.greyedOut) OnClick?.Invoke(this);
    }
}
