// The mod's jobs, run through the plug-in as the host joins it (the example's host part) on the
// stand-in world.
using System.Collections.Generic;
using System.Linq;
using Menu.Remix.MixedUI;
using watcher_warp_rando;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WarpRandoTests
{
    // Hook events are static, so one plug-in is enabled for the whole run.
    static readonly OverWorld overWorld = Program.Start();
    static readonly WarpRando.WarpRandoOptions Options = (WarpRando.WarpRandoOptions)Program.Options;
    readonly SaveState save = new SaveState();

    // Each test starts on a new save with the settings at their defaults.
    public WarpRandoTests()
    {
        overWorld.game.session = new StoryGameSession { saveState = save };
        foreach (ConfigurableBase setting in Options.config.configurables.Values)
        {
            setting.BoxedValue = setting.defaultValue;
        }
    }

    // The targets that the room's warp rolls in each of the cycles 0 to count - 1.
    List<string> Rolls(string room, int count = 100) =>
        Enumerable.Range(0, count).Select(cycle =>
        {
            save.cycleNumber = cycle;
            return Program.Warp(overWorld, room).destRoom;
        }).ToList();

    static string[] Set(List<string> rolls) => rolls.Distinct().OrderBy(s => s).ToArray();

    [Fact]
    public void LoadRegistersOptionsAndRollsStandardTargets()
    {
        Assert.Same(Options, MachineConnector.GetRegisteredOI("garbedor.warprando"));
        Options.DynamicDestinationsPossible.Value = Options.RottedDestinationsPossible.Value = false;
        Assert.Equal(new[] { "wbla_b01", "wskb_a01" }, Set(Rolls("WSKB_A01")));
    }
}
