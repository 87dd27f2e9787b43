/*
 * Loads the RATS plug-in and drives simulated Rain Meadow peers from typed commands, one per input
 * line, answering each command with one line per peer that describes its menu or game state. Start
 * has to run first: it empties the shared lobby list, enables each plug-in class whose only
 * dependency is Rain Meadow, and runs the game's mod initialisation so the plug-in's hooks are
 * attached. Run finds the named peer, or else the lobby owner, enters that lobby so the static
 * OnlineManager fields point at it, carries out the command, and then describes every lobby. Frame
 * updates every peer's main loop once and then runs the shared network step.
 */
using System.Reflection;
using BepInEx;
using Menu;
using RainMeadow;
using Test_Meadow_Gamemode;

namespace Example;

// Does the hosts' part (BepInEx, Rain World, Rain Meadow's local lobby), driven by typed commands.
public class Host
{
    /// <summary>
    /// Holds each peer's copy of the plug-in's static siren between frames, keyed by that peer's
    /// lobby.
    /// </summary>
    private readonly Dictionary<Lobby, ChunkSoundEmitter> sirens = new();

    public static void Main()
    {
        var host = new Host();
        Console.Write(host.Start());
        for (string line; (line = Console.ReadLine()) != null;)
            Console.Write(host.Run(line));
    }

    public string Start()
    {
        OnlineManager.lobbies.Clear();
        string text = "";
        foreach (var type in Assembly.Load("RATS").GetTypes())
        {
            // Rain Meadow is the one mod loaded beside it.
            if (type.GetCustomAttribute<BepInPlugin>() is not { } plugin || type.GetCustomAttributes<BepInDependency>().Any(d => d.DependencyGUID != "henpemaz_rainmeadow")) continue;
            type.GetMethod("OnEnable").Invoke(Activator.CreateInstance(type), null);
            text += $"loaded {plugin.GUID} {plugin.Name} {plugin.Version}\n";
        }
        new RainWorld().OnModsInit();
        return text;
    }

    public string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A peer is found only when a second word names a joined player; the owner is the lobby
        // whose own player owns it, so it is null until someone has joined.
        var peer = OnlineManager.lobbies.Find(l => words.Length > 1 && l.me.id == words[1]);
        var owner = OnlineManager.lobbies.Find(l => l.me == l.owner);
        (peer ?? owner)?.Enter();
        int frames = 1;
        switch (words.FirstOrDefault())
        {
            // Joining a name that is already taken matches no case and falls through to the
            // unknown-command reply.
            case "join" when words.Length == 2 && peer == null:
                LocalMatchmakingManager.JoinLobby(words[1], new());
                break;
            case "lobotomy" when owner?.manager.currentMainLoop is RatMenu menu:
                ((Menu.Remix.MixedUI.OpCheckBox)menu.tabWrapper.subObjects.OfType<Menu.Remix.UIelementWrapper>().First().thisElement).Click();
                break;
            case "play" when peer?.manager.currentMainLoop is RatMenu menu:
                menu.mainPage.subObjects.OfType<SimplerButton>().First().Clicked();
                break;
            case "move" when words.Length == 3 && peer?.manager.currentMainLoop is RainWorldGame game:
                game.GetRoom(words[2]).AddObject(game.player);
                break;
            // "tick" alone runs one frame and "tick 3" runs three; a count that does not parse
            // falls through to default, and 0 or a negative count runs no frame but still
            // describes every lobby.
            case "tick" when words.Length == 1 || int.TryParse(words[1], out frames):
                for (int i = 0; i < frames; i++) Frame();
                break;
            case "leave" when peer != null:
                peer.Leave();
                break;
            case "quit" when peer?.manager.currentMainLoop is RainWorldGame:
                peer.manager.RequestMainProcessSwitch(peer.gameMode.MenuProcessId());
                break;
            default:
                return $"unknown command, peer or state: {line}\n";
        }
        return string.Concat(OnlineManager.lobbies.Select(Describe));
    }

    private void Frame()
    {
        foreach (var lobby in OnlineManager.lobbies)
        {
            lobby.Enter();
            // The plug-in's static siren belongs to one machine, so each peer keeps its own.
            sirens.TryGetValue(lobby, out FenvilinRATMain.Siren);
            // The TryGetValue above sets the static siren to null for a peer that has none stored
            // yet; whatever the update leaves in it is stored back for that peer below.
            lobby.manager.currentMainLoop.Update();
            sirens[lobby] = FenvilinRATMain.Siren;
        }
        // The network step runs once per frame, only after every peer has updated.
        OnlineManager.Tick();
    }

    private static string Describe(Lobby lobby)
    {
        // The cast assumes every lobby runs the RATS game mode.
        var data = ((RatGameMode)lobby.gameMode).data;
        string text = $"{lobby.me.id}: ";
        if (lobby.manager.currentMainLoop is RatMenu menu)
        {
            var button = menu.mainPage.subObjects.OfType<SimplerButton>().First();
            text += $"menu, button {((MenuLabel)button.subObjects.Last()).label.text}{(button.buttonBehav.greyedOut ? " greyed out" : "")}, {(menu.tabWrapper.subObjects.Count > 0 ? "" : "no ")}check box";
        }
        else if (lobby.manager.currentMainLoop is RainWorldGame game)
        {
            var room = game.player.room;
            // First throws if the HUD has no RatUI part, so a running game is expected to have
            // one.
            var alarm = game.cam.hud.parts.OfType<RatUI>().First().BreachAlarm;
            text += $"room {room.name}, alarm {(alarm.isVisible ? alarm.text : "hidden")}, siren {(room.updateList.OfType<ChunkSoundEmitter>().Any() ? "on" : "off")}";
            // Only a room holding an Oracle, such as SS_AI, adds the resident part; bounce lists
            // the distinct bounce values joined by slashes, for example "0.65" when every object
            // shares one.
            if (room.updateList.OfType<Oracle>().FirstOrDefault()?.oracleBehavior is { } resident)
                text += $", resident {resident.action.value} {resident.movementBehavior.value}, gravity {room.gravity}, bounce {string.Join("/", room.updateList.OfType<PhysicalObject>().Select(o => o.bounce).Distinct())}";
        }
        return text + $"; rats [{string.Join(",", data.rats.Select(p => p.id))}], breach {data.containmentBreach}, lobotomy {data.Lobotomy}\n";
    }
}
