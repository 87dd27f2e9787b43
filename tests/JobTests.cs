/*
 * xUnit tests that drive Host with the same commands a user would type and check each peer's
 * described state, the game mode's shared data and the RPCs queued for each player. Each test gets
 * a new JobTests instance, so the constructor's Start empties the static lobby list and enables
 * the plug-in again before the test body runs. Helpers look peers up by name in that list, and
 * OwnerTicksTwice calls the owner's LobbyTick directly, outside the network step, so that what it
 * queues can be inspected before Tick delivers it.
 */
using System.Reflection;
using Example;
using RainMeadow;
using Test_Meadow_Gamemode;
using UnityEngine;
using Xunit;

// The hosts' state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class JobTests
{
    // Two ticks bring B's flag to the owner and the count back.
    private static readonly string[] OneRatOut = { "join A", "join B", "play A", "tick 2", "play B", "move B SU_A01", "tick 2" };
    private readonly Host host = new();
    private readonly string started;

    public JobTests() => started = host.Start();

    /// <summary>
    /// ToList makes every command run; Last on the bare Select over an array could call the
    /// selector for the final element only.
    /// </summary>
    private string Run(params string[] commands) => commands.Select(host.Run).ToList().Last();

    private static Lobby Peer(string name) => OnlineManager.lobbies.Find(l => l.me.id == name);

    private static RatGameMode Mode(string name) => (RatGameMode)Peer(name).gameMode;

    private static RainWorldGame Game(string name) => (RainWorldGame)Peer(name).manager.currentMainLoop;

    private static void OwnerTicksTwice()
    {
        // Entering A first points the static lobby and player at the owner, which the mode's code
        // expects when it runs outside Frame.
        Peer("A").Enter();
        Mode("A").LobbyTick(1);
        Mode("A").LobbyTick(2);
    }

    [Fact]
    public void Job1_LoadingRegistersTheModeAndAttachesEachHookOnce()
    {
        Assert.Equal("loaded Fenvilin.RATGameMode RATS 0.0.1\n", started);
        // A second OnModsInit after the one Start already ran must still leave each hook attached
        // once; an event's backing field is private, hence the NonPublic lookup below.
        new RainWorld().OnModsInit();
        var mode = OnlineGameMode.gameModes.Single(m => m.Key.value == "RATS");
        Assert.Equal((typeof(RatGameMode), "A rubber room full of rubber RATS!", "RATS"), (mode.Value, OnlineGameMode.descriptions[mode.Key], LocalMatchmakingManager.localGameMode));
        Assert.Single(ExtEnum<SoundID>.values, "RAT_SIREN");
        foreach (var (hooks, name) in new[] { (typeof(On.ProcessManager), "PostSwitchMainProcess"), (typeof(On.SSOracleBehavior), "Update"), (typeof(On.SSOracleBehavior), "NewAction"), (typeof(On.Player), "Update"), (typeof(On.HUD.HUD), "InitSinglePlayerHud") })
            Assert.Single(((Delegate)hooks.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).GetInvocationList());
    }

    [Fact]
    public void Job2_EachPeerGetsTheModeItsDataAndTheRatLook()
    {
        Run("join A", "join B");
        var mode = Assert.IsType<RatGameMode>(Peer("B").gameMode);
        // Single means the mode's data object is the only resource data on B's lobby.
        Assert.Same(mode.data, Assert.Single(Peer("B").data));
        Assert.True(mode.clientSettings.TryGetData<RatData>(out var settingsData) && Peer("B").avatar.TryGetData<RatData>(out var avatarData) && settingsData == avatarData);
        Assert.Equal((Color.red, new Color(0.01f, 0.01f, 0.01f), SlugcatStats.Name.White, "RAT"), (mode.avatarSettings.eyeColor, mode.avatarSettings.bodyColor, mode.avatarSettings.playingAs, mode.avatarSettings.nickname));
    }

    [Fact]
    public void Job3_TheOwnersLobotomyReachesAllAndAClientPlaysOnlyOnceTheOwnersGameRuns()
    {
        // Only the owner's menu has the check box, so "lobotomy" clicks it on A, and one tick is
        // enough for the flag to show on B's line.
        Assert.Matches("A: menu, button RAT TIME!!!!, check box.*\nB: .* greyed out, no check box.*lobotomy True", Run("join A", "join B", "lobotomy", "tick", "play B"));
        var manager = Peer("A").manager;
        // Both are set to non-null values so that the assertion below can show that starting A's
        // game clears them.
        manager.arenaSitting = manager.rainWorld.progression.currentSaveState = new();
        // OnlineManager.Tick sets isInGame only after every main loop has updated in Frame, so one
        // tick after A starts, B is still expected to be greyed out; after the next tick B can
        // play into SS_AI.
        Assert.Contains("greyed out", Run("play A", "tick"));
        Assert.Equal((null, null, "SS_AI", SlugcatStats.Name.White), (manager.arenaSitting, manager.rainWorld.progression.currentSaveState, Game("A").player.room.name, Game("A").player.SlugCatClass));
        Assert.Contains("B: room SS_AI", Run("tick", "play B"));
    }

    [Fact]
    public void Job4_EveryPlayerIsListedOnceAndGonePlayersAreDropped()
    {
        Run("join A", "join B", "join C");
        OwnerTicksTwice();
        // A request still queued is not sent again, and AddRat adds a player once.
        Assert.Equal(3, Peer("A").me.OutgoingEvents.Count);
        Mode("B").ratData.outOfSSAI = true;
        // The static lobby is still A's from OwnerTicksTwice, so AddRat runs as the owner and adds
        // B.
        FenvilinRATMain.AddRat(null, Peer("B").me);
        Mode("A").LobbyTick(3);
        // B's data has not arrived, so it counts as contained.
        Assert.Equal(0, Mode("A").data.containmentBreach);
        // The "no check box" prefix pins this match to a client's line, and ", check box" below
        // pins it to the owner's, since only the owner's menu has one.
        Assert.Contains("no check box; rats [B,A,C], breach 1", Run("tick 2"));
        // C is gone before the owner's list says so.
        OnlineManager.lobbies.Remove(Peer("C"));
        Assert.Contains("no check box; rats [B,A]", Run("tick"));
        Assert.Contains(", check box; rats [A,C]", Run("leave B"));
    }

    [Fact]
    public void Job5_ARatOutIsCountedByAllAndAChangeGoesOnceToTheOthers()
    {
        Assert.Matches(@"A: room SS_AI.*breach 1.*\nB: room SU_A01.*breach 1", Run(OneRatOut));
        Run("move B SS_AI", "tick");
        OwnerTicksTwice();
        Assert.Empty(Peer("A").me.OutgoingEvents);
        // InvokeRPC enqueues on the target player, so each queue holds what was sent to that
        // player; Tick has already emptied them, so what is left comes from the owner's two direct
        // ticks: one ChangeBreachAmount(0) to B and nothing to A itself.
        Assert.True(((RPCEvent)Assert.Single(Peer("B").me.OutgoingEvents)).IsIdentical(FenvilinRATMain.ChangeBreachAmount, (ushort)0));
    }

    [Fact]
    public void Job6_EachPlayerKeepsOneSirenOnItsBodyWhileRatsAreOut()
    {
        Run(OneRatOut.Append("tick 4").ToArray());
        var player = Game("A").player;
        var siren = Assert.Single(player.room.updateList.OfType<ChunkSoundEmitter>());
        Assert.Same(player.mainBodyChunk, siren.chunk);
        // SS_AI runs before SU_A01, so only the room change starts B's siren there at once.
        Assert.Contains("B: room SS_AI, alarm A RAT HAS BREACHED CONTAINMENT, siren on", Run("move B SS_AI", "tick"));
        Assert.Same(siren, Assert.Single(player.room.updateList.OfType<ChunkSoundEmitter>()));
        Assert.Empty(Game("B").rooms["SU_A01"].updateList);
        Assert.Matches("A: .*siren off.*\nB: .*siren off", Run("tick 3"));
    }

    [Fact]
    public void Job7_TheAlarmCountsTheRatsOutAndPulses()
    {
        Run("join A", "play A");
        var hud = Game("A").cam.hud;
        var alarm = Assert.Single(hud.parts.OfType<RatUI>()).BreachAlarm;
        string Show(ushort count)
        {
            Mode("A").data.containmentBreach = count;
            hud.Update();
            return alarm.isVisible ? alarm.text : "hidden";
        }
        Assert.Equal(new[] { "A RAT HAS BREACHED CONTAINMENT", "2 RATS HAVE BREACHED CONTAINMENT", "hidden" }, new ushort[] { 1, 2, 0 }.Select(Show).ToList());
        Mode("A").data.containmentBreach = 1;
        // Show has already run three HUD updates, so starting at 3 brings the total to 40.
        for (int i = 3; i < 40; i++) hud.Update();
        Assert.Equal(new Color(0f, 0f, 0f, 0.25f), alarm.color);
    }

    [Fact]
    public void Job8_TheResidentOnlyTalksInAHeavyBouncyChamber()
    {
        // SSOracleBehavior.Update's own body sets Idle, working 1 and gravity 0, so Talk, working
        // 0 and gravity 1 here come from the hooks attached to it.
        Assert.Contains("A: room SS_AI, alarm hidden, siren off, resident General_MarkTalk Talk, gravity 1, bounce 0.65;", Run("join A", "play A", "tick"));
        var resident = Game("A").rooms["SS_AI"].updateList.OfType<Oracle>().Single().oracleBehavior;
        Assert.Equal((0f, 0f), (Peer("A").manager.musicPlayer.song.fadeOut, resident.working));
        // Without the lobotomy, a request to go idle does not take hold; once Lobotomy is set, an
        // idle action stays through the next tick.
        resident.NewAction(SSOracleBehavior.Action.General_Idle);
        Assert.Same(SSOracleBehavior.Action.General_MarkTalk, resident.action);
        resident.action = SSOracleBehavior.Action.General_Idle;
        Mode("A").data.Lobotomy = true;
        Assert.Contains("resident General_Idle Talk", Run("tick"));
    }

    [Fact]
    public void Job9_TheOwnersShutdownClearsTheCountAndListForAll()
    {
        Run(OneRatOut);
        // After quitting, A is back in the menu, and its own line already shows the cleared list;
        // B's line shows it one tick later.
        Assert.Contains(", check box; rats [], breach 0", Run("quit A"));
        Assert.Matches(@"B: room SU_A01.*rats \[\], breach 0", Run("tick"));
    }

    [Fact]
    public void Job10_SetFieldValueSetsTheFieldAndReturnsTheObject()
    {
        var data = new RatLobbyData();
        Assert.Same(data, data.SetFieldValue(typeof(RatLobbyData).GetField("Lobotomy"), true));
        Assert.True(data.Lobotomy);
    }
}
