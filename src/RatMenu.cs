/*
 * Lobby menu whose play button starts a story game as White in room "SS_AI". The owner also gets a
 * Lobotomy checkbox that writes into the lobby data. For other players the button stays greyed out
 * until the game mode reports it is in game.
 */
using Menu;
using Menu.Remix;
using Menu.Remix.MixedUI;
using RainMeadow;
using RWCustom;
using UnityEngine;

namespace Test_Meadow_Gamemode;

public class RatMenu : CustomLobbyMenu
{
    private Lobby lobby;
    private RatGameMode gamemode;
    private SimplerButton playButton;

    private OpCheckBox lobotomyCheckBox;

    public RatMenu(ProcessManager manager) : base(manager, FenvilinRATMain.RATMENU)
    {
        lobby = OnlineManager.lobby;
        gamemode = (RatGameMode)lobby.gameMode;
        // The lines after the Add call treat the button's last sub-object as its MenuLabel and
        // swap in a centred display-font label placed at y -10000.
        playButton = new SimplerButton(this, mainPage, Translate("RAT TIME!!!!"), new Vector2(1000f, 50f), new(300, 220), "RATS!!!!!!");
        playButton.OnClick += Play;
        mainPage.subObjects.Add(playButton);

        (playButton.subObjects[playButton.subObjects.Count - 1] as MenuLabel).label = new FLabel(Custom.GetDisplayFont(), "RAT TIME!!!!");
        (playButton.subObjects[playButton.subObjects.Count - 1] as MenuLabel).label.alignment = FLabelAlignment.Center;
        (playButton.subObjects[playButton.subObjects.Count - 1] as MenuLabel).label.y = -10000f;
        (playButton.subObjects[playButton.subObjects.Count - 1] as MenuLabel).Container.AddChild((playButton.subObjects[playButton.subObjects.Count - 1] as MenuLabel).label);

        if (lobby.isOwner)
        {
            // The checkbox starts from the current lobby value and exists only for the owner.
            lobotomyCheckBox = new(new Configurable<bool>(gamemode.data.Lobotomy), new Vector2(1000, 300))
            {
                description = "LOBOTOMY???"
            };
            new UIelementWrapper(this.tabWrapper, lobotomyCheckBox);
            lobotomyCheckBox.OnValueChanged += LobotomyCheckBox_OnValueChanged;

        }
    }

    private void LobotomyCheckBox_OnValueChanged(UIconfig config, string value, string oldValue)
    {
        // The checkbox passes its value as a string, which is parsed back to a bool.
        gamemode.data.Lobotomy = bool.Parse(value);
    }

    public override void Update()
    {
        base.Update();
        // The owner's button is never greyed out here; other players can press it only once a game
        // is running.
        if (!lobby.isOwner) playButton.buttonBehav.greyedOut = !gamemode.isInGame;
    }

    /// <summary>
    /// Clears the arena sitting and the in-memory save state and selects White. It then asks for a
    /// region-select start in room "SS_AI" before switching to the game process.
    /// </summary>
    private void Play(SimplerButton button)
    {
        this.manager.arenaSitting = null;
        this.manager.rainWorld.progression.ClearOutSaveStateFromMemory();
        this.manager.rainWorld.progression.miscProgressionData.currentlySelectedSinglePlayerSlugcat = SlugcatStats.Name.White;
        manager.menuSetup.startGameCondition = ProcessManager.MenuSetup.StoryGameInitCondition.RegionSelect;
        manager.menuSetup.regionSelectRoom = "SS_AI";
        manager.RequestMainProcessSwitch(ProcessManager.ProcessID.Game);
    }
}
