/*
 * Registers a Rain Meadow game mode and, once mods have initialised, hooks game methods so that
 * while a RatGameMode lobby is active the oracle stays locked in a talk state, each locally owned
 * avatar reports whether it is outside room "SS_AI", a siren loops while any breach is counted,
 * and a breach HUD part is added. The two RPC methods let the lobby owner's messages change the
 * shared lobby data, and each change is followed by NewVersion.
 */
using BepInEx;
using RainMeadow;
using UnityEngine;

namespace Test_Meadow_Gamemode;

[BepInDependency("henpemaz_rainmeadow", BepInDependency.DependencyFlags.HardDependency)]
[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
public class FenvilinRATMain : BaseUnityPlugin
{
    public const string PLUGIN_GUID = "Fenvilin.RATGameMode";
    public const string PLUGIN_NAME = "RATS";
    public const string PLUGIN_VERSION = "0.0.1";
    /// <summary>
    /// The true argument registers the new entries with the game's extensible enums, so both values
    /// can be looked up by name.
    /// </summary>
    public static OnlineGameMode.OnlineGameModeType RATGameMode = new OnlineGameMode.OnlineGameModeType("RATS", true);
    public static ProcessManager.ProcessID RATMENU = new ProcessManager.ProcessID("RATMenu", true);
    public static SoundID RAT_SIREN;
    /// <summary>
    /// Static guard so the hooks and registrations below are added only once, even if OnModsInit
    /// runs again.
    /// </summary>
    public static bool init;
    public static ChunkSoundEmitter Siren;

    public void OnEnable()
    {
        // Only this hook is added at enable time; all others wait until the game has initialised
        // its mods.
        On.RainWorld.OnModsInit += RainWorld_OnModsInit;
    }

    private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig(self);
        if (!init)
        {
            On.ProcessManager.PostSwitchMainProcess += ProcessManager_PostSwitchMainProcess;
            OnlineGameMode.RegisterType(RATGameMode, typeof(RatGameMode), "A rubber room full of rubber RATS!");
            // Uses the plugin name "RATS", the same string as the registered mode type.
            LocalMatchmakingManager.localGameMode = PLUGIN_NAME;
            On.SSOracleBehavior.Update += SSOracleBehavior_Update;
            On.SSOracleBehavior.NewAction += SSOracleBehavior_NewAction;
            On.Player.Update += Player_Update;
            On.HUD.HUD.InitSinglePlayerHud += HUD_InitSinglePlayerHud;

            // Must be registered before Player_Update tries to play the siren.
            RAT_SIREN = new SoundID("RAT_SIREN", true);

            init = true;
        }
    }

    private void HUD_InitSinglePlayerHud(On.HUD.HUD.orig_InitSinglePlayerHud orig, HUD.HUD self, RoomCamera cam)
    {
        orig(self, cam);
        if (OnlineManager.lobby != null && OnlineManager.lobby.gameMode is RatGameMode rgm)
        {
            self.AddPart(new RatUI(self, self.fContainers[0], rgm));
        }
    }

    private void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
    {
        orig(self, eu);
        // Only the avatar this client owns drives the siren and its own RatData flag, so each
        // client handles its own player.
        if (OnlineManager.lobby != null && OnlineManager.lobby.gameMode is RatGameMode rgm && self.abstractCreature.GetOnlineObject() is { } onc && onc.isMine)
        {
            if (rgm.data.containmentBreach > 0)
            {
                // A new emitter is started when there is none yet, when the player has moved to
                // another room, or when the old one is marked for deletion.
                if (Siren is null || Siren.room != self.room || Siren.slatedForDeletetion)
                {
                    Siren = self.room.PlaySound(RAT_SIREN, self.mainBodyChunk, false, 0.3f, 1f);
                    Siren.alive = true;
                    // With active upkeep required, the sound lasts only while alive is set again
                    // every update, which the next line does.
                    Siren.requireActiveUpkeep = true;
                }
                Siren.alive = true;
            }
            else if (Siren != null)
            {
                // When the breach count is zero, the siren is stopped and cleared so a later
                // breach starts a fresh one.
                Siren.Destroy();
                Siren = null;
            }
            if (self.abstractCreature.GetOnlineObject() is { } o)
            {
                if (o.TryGetData<RatData>(out var rd))
                {
                    // The owner's LobbyTick counts rats with this flag set to get the breach
                    // number.
                    rd.outOfSSAI = self.abstractCreature.Room.name != "SS_AI";
                }
            }
        }
    }

    /// <summary>
    /// Adds the player only if they are missing, so repeated calls cannot create duplicates, then
    /// bumps the lobby version.
    /// </summary>
    [RPCMethod]
    public static void AddRat(RPCEvent rpcEvent, OnlinePlayer player)
    {
        RatGameMode rgm = (RatGameMode)OnlineManager.lobby.gameMode;
        if (!rgm.data.rats.Contains(player))
        {
            rgm.data.rats.Add(player);
            rgm.lobby.NewVersion();
        }
    }
    /// <summary>
    /// Overwrites the count with the owner's value instead of adding to it.
    /// </summary>
    [RPCMethod]
    public static void ChangeBreachAmount(RPCEvent rpcEvent, ushort count)
    {
        RatGameMode rgm = (RatGameMode)OnlineManager.lobby.gameMode;
        rgm.data.containmentBreach = count;
        rgm.lobby.NewVersion();
    }

    private void SSOracleBehavior_NewAction(On.SSOracleBehavior.orig_NewAction orig, SSOracleBehavior self, SSOracleBehavior.Action nextAction)
    {
        // Skips the original when Lobotomy is on or when the action is anything but
        // General_MarkTalk. With Lobotomy on, even the General_MarkTalk forced by the Update hook
        // is swallowed.
        if (OnlineManager.lobby != null && OnlineManager.lobby.gameMode is RatGameMode rgm && (rgm.data.Lobotomy || nextAction != SSOracleBehavior.Action.General_MarkTalk))
        {

        }
        else orig(self, nextAction);
    }

    private void SSOracleBehavior_Update(On.SSOracleBehavior.orig_Update orig, SSOracleBehavior self, bool eu)
    {
        // Before the original update runs, music is faded out and the talk action, talk movement
        // and zero working are forced.
        if (OnlineManager.lobby != null && OnlineManager.lobby.gameMode is RatGameMode)
        {
            if (self.oracle.room.game.manager.musicPlayer != null && self.oracle.room.game.manager.musicPlayer.song != null)
            {
                self.oracle.room.game.manager.musicPlayer.song.FadeOut(0f);
            }
            self.NewAction(SSOracleBehavior.Action.General_MarkTalk);
            self.movementBehavior = SSOracleBehavior.MovementBehavior.Talk;
            self.working = 0f;
        }

        orig(self, eu);
        // These values are applied again after the original update, because it can change them.
        // Every physical object in the room also gets a bounce of 0.65.
        if (OnlineManager.lobby != null && OnlineManager.lobby.gameMode is RatGameMode)
        {
            self.movementBehavior = SSOracleBehavior.MovementBehavior.Talk;
            self.oracle.room.gravity = 1f;
            self.working = 0f;
            foreach (var item in self.oracle.room.updateList)
            {
                if (item is PhysicalObject phys)
                {
                    phys.bounce = 0.65F;
                }
            }
        }
    }

    private void ProcessManager_PostSwitchMainProcess(On.ProcessManager.orig_PostSwitchMainProcess orig, ProcessManager self, ProcessManager.ProcessID ID)
    {
        // For the custom menu ID, a RatMenu becomes the main loop. The original method still runs
        // for every ID.
        if (ID == RATMENU)
        {
            self.currentMainLoop = new RatMenu(self);
        }
        orig(self, ID);
    }
}

public static class Extensions
{
    /// <summary>
    /// Sets the field through reflection and returns the same object, so calls can be chained.
    /// </summary>
    public static object SetFieldValue(this object obj, System.Reflection.FieldInfo info, object set)
    {
        info.SetValue(obj, set);
        return obj;
    }
}
