/*
 * HUD part showing a red breach warning near the top of the screen while the lobby's breach count
 * is above zero. The warning pulses with a frame counter and switches between singular and plural
 * text.
 */
using HUD;
using RWCustom;
using UnityEngine;

namespace Test_Meadow_Gamemode;

public class RatUI : HudPart
{
    public RatGameMode rgm;
    public FLabel BreachAlarm;
    public static SoundEmitter soundEmitter;
    public int cycle;

    public RatUI(HUD.HUD hud, FContainer fContainer, RatGameMode rgm) : base(hud)
    {
        this.rgm = rgm;
        BreachAlarm = new FLabel(Custom.GetDisplayFont(), "A RAT HAS BREACHED CONTAINMENT")
        {
            scale = 3f,
            alignment = FLabelAlignment.Center,
            color = Color.red,
            isVisible = false
        };
        // Centred horizontally, 140 pixels below the top edge.
        BreachAlarm.SetPosition(new Vector2(hud.rainWorld.options.ScreenSize.x / 2, hud.rainWorld.options.ScreenSize.y - 140));
        fContainer.AddChild(BreachAlarm);
    }

    public override void Update()
    {
        base.Update();
        cycle++;
        if (rgm.data.containmentBreach > 0)
        {
            BreachAlarm.isVisible = true;
            // Triangle wave with an 80-update period: cycle 0 gives red 1 and alpha 1, cycle 20
            // gives red 0.5 and alpha 0.625, and cycle 40 gives red 0 and alpha 0.25.
            BreachAlarm.color = new Color(Mathf.Abs((cycle % 80) - 40f) / 40f, 0f, 0f, 0.25f + Mathf.Abs((cycle % 80) - 40f) / 40f * 0.75f);
            // A count of exactly one uses the singular text; larger counts print the number.
            if (rgm.data.containmentBreach == 1)
            {
                BreachAlarm.text = "A RAT HAS BREACHED CONTAINMENT";
            }
            else
            {
                BreachAlarm.text = string.Format("{0} RATS HAVE BREACHED CONTAINMENT", rgm.data.containmentBreach);
            }
        }
        else
        {
            BreachAlarm.isVisible = false;
        }
    }

    public override void Draw(float timeStacker)
    {
        base.Draw(timeStacker);
    }
}
