// Stand-in for Rain World, with Futile, Remix and the On.* hooks: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using RainMeadow;
using UnityEngine;

public class ExtEnum<T>
{
    public static List<string> values = new();
    public string value;

    public ExtEnum() { }

    public ExtEnum(string value, bool register = false)
    {
        this.value = value;
        if (register) values.Add(value);
    }
}

public class SoundID : ExtEnum<SoundID>
{
    public SoundID(string value, bool register = false) : base(value, register) { }
}

public class SlugcatStats
{
    public class Name : ExtEnum<Name>
    {
        public static readonly Name White = new() { value = "White" };
    }
}

public class RainWorld
{
    public Options options = new();
    public PlayerProgression progression = new();

    public void OnModsInit() => On.RainWorld.Wrap(self => { })(this);
}

public class Options
{
    /// <summary>
    /// Fixed at 1366 by 768 here, whereas Rain World takes the screen size from the player's
    /// options.
    /// </summary>
    public Vector2 ScreenSize = new(1366f, 768f);
}

public class PlayerProgression
{
    public class MiscProgressionData
    {
        public SlugcatStats.Name currentlySelectedSinglePlayerSlugcat;
    }

    public MiscProgressionData miscProgressionData = new();
    public object currentSaveState;

    public void ClearOutSaveStateFromMemory() => currentSaveState = null;
}

public class ProcessManager
{
    public class ProcessID : ExtEnum<ProcessID>
    {
        public static readonly ProcessID Game = new("Game", true);

        public ProcessID(string value, bool register = false) : base(value, register) { }
    }

    public class MenuSetup
    {
        public class StoryGameInitCondition : ExtEnum<StoryGameInitCondition>
        {
            public static readonly StoryGameInitCondition RegionSelect = new() { value = "RegionSelect" };
        }

        public StoryGameInitCondition startGameCondition;
        public string regionSelectRoom;
    }

    public RainWorld rainWorld = new();
    public MenuSetup menuSetup = new();
    public object arenaSitting;
    public MusicPlayer musicPlayer = new();
    public MainLoopProcess currentMainLoop;

    /// <summary>
    /// Switches at once here; Rain World only records the request and performs the switch during
    /// later updates, after the current process has faded out.
    /// </summary>
    public void RequestMainProcessSwitch(ProcessID ID)
    {
        currentMainLoop?.ShutDownProcess();
        PostSwitchMainProcess(ID);
    }

    /// <summary>
    /// Only the Game ID gets a new process here; for any other ID currentMainLoop keeps its
    /// previous process unless a hook replaces it, whereas Rain World builds the matching menu or
    /// game.
    /// </summary>
    public void PostSwitchMainProcess(ProcessID ID) => On.ProcessManager.Wrap((self, id) =>
    {
        if (id == ProcessID.Game) self.currentMainLoop = new RainWorldGame(self);
    })(this, ID);
}

public class MusicPlayer
{
    public Song song = new();
}

public class Song
{
    public float? fadeOut;

    public void FadeOut(float speed) => fadeOut = speed;
}

public class MainLoopProcess
{
    public ProcessManager manager;

    public virtual void Update() { }

    public virtual void ShutDownProcess() { }
}

public class RainWorldGame : MainLoopProcess
{
    public Dictionary<string, Room> rooms = new();
    public Player player;
    public RoomCamera cam = new();

    public RainWorldGame(ProcessManager manager)
    {
        this.manager = manager;
        var setup = manager.menuSetup;
        // Rain Meadow's part: the player's creature is the peer's online avatar.
        player = new() { abstractCreature = OnlineManager.lobby?.avatar.abstractCreature ?? new(), SlugCatClass = manager.rainWorld.progression.miscProgressionData.currentlySelectedSinglePlayerSlugcat };
        player.abstractCreature.realizedCreature = player;
        GetRoom(setup.startGameCondition == ProcessManager.MenuSetup.StoryGameInitCondition.RegionSelect ? setup.regionSelectRoom : "SU_C04").AddObject(player);
        cam.hud = new() { rainWorld = manager.rainWorld };
        cam.hud.InitSinglePlayerHud(cam);
    }

    public Room GetRoom(string name)
    {
        if (!rooms.TryGetValue(name, out var room))
        {
            rooms[name] = room = new() { game = this, name = name };
            if (name == "SS_AI") room.AddObject(new Oracle());
        }
        return room;
    }

    public override void Update()
    {
        foreach (var room in rooms.Values) room.Update();
        cam.hud.Update();
    }

    // Rain Meadow's part: the game mode hears of the shutdown.
    public override void ShutDownProcess() => OnlineManager.lobby?.gameMode.GameShutDown(this);
}

public class RoomCamera
{
    public HUD.HUD hud;
}

public class Room
{
    public RainWorldGame game;
    public string name;
    public float gravity = 1f;
    public List<UpdatableAndDeletable> updateList = new();

    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room?.updateList.Remove(obj);
        obj.room = this;
        updateList.Add(obj);
    }

    /// <summary>
    /// Sound ID, loop, volume and pitch are ignored and nothing is heard, whereas Rain World plays
    /// the sound from the emitter.
    /// </summary>
    public ChunkSoundEmitter PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        var emitter = new ChunkSoundEmitter { chunk = chunk };
        AddObject(emitter);
        return emitter;
    }

    public void Update()
    {
        foreach (var obj in updateList.ToList()) obj.Update(false);
    }
}

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;

    public virtual void Update(bool eu) { }

    public void Destroy()
    {
        slatedForDeletetion = true;
        room.updateList.Remove(this);
    }
}

public class SoundEmitter : UpdatableAndDeletable
{
    public bool alive, requireActiveUpkeep;

    // With upkeep, one that nobody kept alive since the last frame is removed.
    public override void Update(bool eu)
    {
        if (requireActiveUpkeep && !alive) Destroy();
        alive = false;
    }
}

public class ChunkSoundEmitter : SoundEmitter
{
    public BodyChunk chunk;
}

public class BodyChunk
{
}

public class PhysicalObject : UpdatableAndDeletable
{
    public float bounce;
}

public class AbstractCreature
{
    public Player realizedCreature;

    public Room Room => realizedCreature?.room;
}

public class Player : PhysicalObject
{
    public AbstractCreature abstractCreature;
    public BodyChunk mainBodyChunk = new();
    public SlugcatStats.Name SlugCatClass;

    /// <summary>
    /// The body under the hooks is empty, unlike Rain World, where Player.Update moves the slugcat
    /// and reads its input.
    /// </summary>
    public override void Update(bool eu) => On.Player.Wrap((self, e) => { })(this, eu);
}

public class Oracle : PhysicalObject
{
    public SSOracleBehavior oracleBehavior;

    public Oracle() => oracleBehavior = new() { oracle = this };

    public override void Update(bool eu) => oracleBehavior.Update(eu);
}

public class SSOracleBehavior
{
    public class Action : ExtEnum<Action>
    {
        public static readonly Action General_Idle = new() { value = "General_Idle" }, General_MarkTalk = new() { value = "General_MarkTalk" };
    }

    public class MovementBehavior : ExtEnum<MovementBehavior>
    {
        public static readonly MovementBehavior Idle = new() { value = "Idle" }, Talk = new() { value = "Talk" };
    }

    public Oracle oracle;
    public Action action = Action.General_Idle;
    public MovementBehavior movementBehavior = MovementBehavior.Idle;
    public float working;

    // What the resident does on its own.
    public void Update(bool eu) => On.SSOracleBehavior.Wrap((SSOracleBehavior self, bool e) =>
    {
        self.movementBehavior = MovementBehavior.Idle;
        self.working = 1f;
        self.oracle.room.gravity = 0f;
    })(this, eu);

    public void NewAction(Action nextAction) => On.SSOracleBehavior.Wrap((SSOracleBehavior self, Action next) => self.action = next)(this, nextAction);
}

public enum FLabelAlignment
{
    Center
}

// Futile draws nothing here.
public class FLabel
{
    public string text;
    public float scale, y;
    public FLabelAlignment alignment;
    public Color color;
    public bool isVisible = true;

    public FLabel(string fontName, string text) => this.text = text;

    public void SetPosition(Vector2 position) { }
}

public class FContainer
{
    public void AddChild(FLabel node) { }
}

namespace RWCustom
{
    public static class Custom
    {
        public static string GetDisplayFont() => "DisplayFont";
    }
}

namespace HUD
{
    public class HUD
    {
        public RainWorld rainWorld;
        public FContainer[] fContainers = { new(), new() };
        public List<HudPart> parts = new();

        public void AddPart(HudPart part) => parts.Add(part);

        /// <summary>
        /// Under the hooks no part is added, unlike Rain World, which adds the single-player parts
        /// such as the food and karma meters.
        /// </summary>
        public void InitSinglePlayerHud(RoomCamera cam) => On.HUD.HUD.Wrap((self, c) => { })(this, cam);

        public void Update()
        {
            foreach (var part in parts) part.Update();
        }
    }

    public class HudPart
    {
        public HUD hud;

        public HudPart(HUD hud) => this.hud = hud;

        public virtual void Update() { }

        public virtual void Draw(float timeStacker) { }
    }
}

namespace Menu
{
    public class Menu : MainLoopProcess
    {
        public MenuObject mainPage = new();

        public Menu(ProcessManager manager, ProcessManager.ProcessID ID) => this.manager = manager;

        /// <summary>
        /// Returns the text unchanged, whereas Rain World looks it up for the selected language.
        /// </summary>
        public string Translate(string text) => text;
    }

    public class MenuObject
    {
        public List<MenuObject> subObjects = new();
    }

    public class MenuLabel : MenuObject
    {
        public FLabel label;
        public FContainer Container = new();
    }

    public class ButtonBehavior
    {
        public bool greyedOut;
    }
}

namespace Menu.Remix
{
    public class UIelementWrapper : MenuObject
    {
        public MixedUI.UIconfig thisElement;

        public UIelementWrapper(MenuObject tabWrapper, MixedUI.UIconfig element)
        {
            thisElement = element;
            tabWrapper.subObjects.Add(this);
        }
    }
}

namespace Menu.Remix.MixedUI
{
    public class Configurable<T>
    {
        public T Value;

        public Configurable(T defaultValue) => Value = defaultValue;
    }

    public class UIconfig
    {
        public string value, description;
    }

    public class OpCheckBox : UIconfig
    {
        public event Action<UIconfig, string, string> OnValueChanged;

        public OpCheckBox(Configurable<bool> config, Vector2 pos) => value = config.Value ? "true" : "false";

        public void Click()
        {
            string oldValue = value;
            value = value == "true" ? "false" : "true";
            OnValueChanged?.Invoke(this, value, oldValue);
        }
    }
}

namespace On
{
    public delegate void Hook<O, S>(O orig, S self);
    public delegate void Hook<O, S, A>(O orig, S self, A arg);

    internal static class Chain
    {
        // The last hook attached runs first; each gets the next as orig.
        public static T Wrap<H, T>(H hooks, T body, Func<H, T, T> bind) where H : Delegate
        {
            foreach (H hook in hooks?.GetInvocationList() ?? new Delegate[0]) body = bind(hook, body);
            return body;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public static event Hook<orig_OnModsInit, global::RainWorld> OnModsInit;

        internal static orig_OnModsInit Wrap(orig_OnModsInit body) => Chain.Wrap(OnModsInit, body, (h, next) => s => h(next, s));
    }

    public static class ProcessManager
    {
        public delegate void orig_PostSwitchMainProcess(global::ProcessManager self, global::ProcessManager.ProcessID ID);
        public static event Hook<orig_PostSwitchMainProcess, global::ProcessManager, global::ProcessManager.ProcessID> PostSwitchMainProcess;

        internal static orig_PostSwitchMainProcess Wrap(orig_PostSwitchMainProcess body) => Chain.Wrap(PostSwitchMainProcess, body, (h, next) => (s, id) => h(next, s, id));
    }

    public static class Player
    {
        public delegate void orig_Update(global::Player self, bool eu);
        public static event Hook<orig_Update, global::Player, bool> Update;

        internal static orig_Update Wrap(orig_Update body) => Chain.Wrap(Update, body, (h, next) => (s, e) => h(next, s, e));
    }

    public static class SSOracleBehavior
    {
        public delegate void orig_Update(global::SSOracleBehavior self, bool eu);
        public delegate void orig_NewAction(global::SSOracleBehavior self, global::SSOracleBehavior.Action nextAction);
        public static event Hook<orig_Update, global::SSOracleBehavior, bool> Update;
        public static event Hook<orig_NewAction, global::SSOracleBehavior, global::SSOracleBehavior.Action> NewAction;

        internal static orig_Update Wrap(orig_Update body) => Chain.Wrap(Update, body, (h, next) => (s, e) => h(next, s, e));

        internal static orig_NewAction Wrap(orig_NewAction body) => Chain.Wrap(NewAction, body, (h, next) => (s, a) => h(next, s, a));
    }

    namespace HUD
    {
        public static class HUD
        {
            public delegate void orig_InitSinglePlayerHud(global::HUD.HUD self, global::RoomCamera cam);
            public static event Hook<orig_InitSinglePlayerHud, global::HUD.HUD, global::RoomCamera> InitSinglePlayerHud;

            internal static orig_InitSinglePlayerHud Wrap(orig_InitSinglePlayerHud body) => Chain.Wrap(InitSinglePlayerHud, body, (h, next) => (s, c) => h(next, s, c));
        }
    }
}
