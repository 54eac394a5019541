// Tests of the mod, run through the plug-in as the host loads it (the example's host part) on the
// stand-in world.
using System.Collections.Generic;
using System.Linq;
using Menu.Remix.MixedUI;
using UnityEngine;
using Watcher;
using watcher_warp_rando;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Hook events and the options are static, so every test shares one enabled plug-in and one
/// overworld; parallel runs are turned off for the assembly, and the constructor resets whatever
/// the previous test changed.
/// </summary>
public class WarpRandoTests
{
    // Hook events are static, so one plug-in is enabled for the whole run.
    static readonly OverWorld overWorld = Program.Start();
    static readonly WarpRando.WarpRandoOptions Options = (WarpRando.WarpRandoOptions)Program.Options;
    /// <summary>
    /// Each test instance gets its own save, and the constructor puts it into the shared game's
    /// session, so both the mod and the test edits see it.
    /// </summary>
    readonly SaveState save = new SaveState();

    // Each test starts on a new save with the settings at their defaults.
    public WarpRandoTests()
    {
        overWorld.game.session = new StoryGameSession { saveState = save };
        foreach (ConfigurableBase setting in Options.config.configurables.Values)
        {
            // Writing the default text back goes through Convert.ChangeType, so "5" becomes int 5
            // and "True" becomes bool true, undoing any Value a previous test set directly.
            setting.BoxedValue = setting.defaultValue;
        }
    }

    // What the room's warp brings to the game in each of the cycles 0 to count - 1.
    List<WarpPoint.WarpPointData> Warps(string room, int count = 100) =>
        Enumerable.Range(0, count).Select(cycle =>
        {
            // The cycle is set before each warp, so rolls can differ between cycles; a room with
            // no warp point gives null here.
            save.cycleNumber = cycle;
            return Program.Warp(overWorld, room);
        }).ToList();

    /// <summary>
    /// Distinct destination rooms, sorted; a null warp from a room with no warp point would throw
    /// on destRoom.
    /// </summary>
    string[] Rooms(string room, int count = 100) => Warps(room, count).Select(d => d.destRoom).Distinct().OrderBy(s => s).ToArray();

    [Fact]
    public void LoadRegistersOptionsAndRollsStandardTargets()
    {
        Assert.Same(Options, MachineConnector.GetRegisteredOI("garbedor.warprando"));
        // With the dynamic and rotted pools off, only the standard targets remain; 100 cycles are
        // expected to reach both of them.
        Options.DynamicDestinationsPossible.Value = Options.RottedDestinationsPossible.Value = false;
        Assert.Equal(new[] { "wbla_b01", "wskb_a01" }, Rooms("WSKB_A01"));
    }

    [Fact]
    public void OptionsScreenBindsTheSixSettingsWithTheirDefaults()
    {
        Options.Initialize();
        OpTab tab = Assert.Single(Options.Tabs);
        Assert.Equal("Options", tab.name);
        Assert.Equal(new[] { "OpCheckBox DYNAMIC_DESTINATIONS_POSSIBLE=True", "OpCheckBox ROTTED_DESTINATIONS_POSSIBLE=True", "OpCheckBox OUTER_RIM_DESTINATIONS_POSSIBLE=False",
            "OpCheckBox CONSISTENT_SEED=True", "OpCheckBox WEIGHTING=True", "OpDragger WEIGHT_MULTIPLIER=5" },
            tab.items.OfType<UIconfig>().Select(c => $"{c.GetType().Name} {c.cfgEntry.key}={c.cfgEntry.BoxedValue}"));
    }

    [Fact]
    public void WarpGetsTheTargetsWarpPositionRegionStandardSettingsAndCamera()
    {
        Options.DynamicDestinationsPossible.Value = Options.RottedDestinationsPossible.Value = false;
        List<WarpPoint.WarpPointData> warps = Warps("WSKB_A01");
        // The index of the first roll that reached wbla_b01 is also its cycle number, which is
        // checked below as cycleSpawnedOn; if no cycle reaches it, the index is -1 and the lookup
        // throws.
        int cycle = warps.FindIndex(w => w.destRoom == "wbla_b01");
        WarpPoint.WarpPointData d = warps[cycle];
        Assert.Equal(new Vector2(1800, 400), d.destPos);
        Assert.Equal("wbla", d.RegionString);
        // GetDestCam returns the first camera whose 1366 x 768 view holds the point, so 1 means
        // the second listed camera holds (1800, 400) and the first does not.
        Assert.Equal(1, d.destCam);
        Assert.Equal((1, true, true, Watcher.Watcher.CYCLE_EXPIRY_PLAYER_CREATED_WARP_POINTS, cycle), (d.uses, d.limitedUse, d.oneWay, d.cycleExpiry, d.cycleSpawnedOn));
    }

    [Fact]
    public void DynamicTargetAndCrampedRoomGiveTheirOwnPositions()
    {
        Options.OuterRimDestinationsPossible.Value = true;
        // 200 cycles give the rarer rooms a chance to appear; First throws if one never does.
        List<WarpPoint.WarpPointData> warps = Warps("WSKB_A01", 200);
        WarpPoint.WarpPointData rim = warps.First(w => w.destRoom == "wora_a01");
        Assert.Equal((new Vector2(700, 350), "wora"), (rim.destPos.Value, rim.RegionString));
        WarpPoint.WarpPointData cramped = warps.First(w => w.destRoom == "wssr_cramped");
        Assert.Equal((new Vector2(450, 270), "wssr", 1), (cramped.destPos.Value, cramped.RegionString, cramped.uses));
    }

    [Fact]
    public void RippleAndNormalLoaderWarpsReachTheGameUnchanged()
    {
        // WSKB_A02's warp point is a ripple warp, and its data arrives as read: the destination
        // keeps its upper case, with no position and no uses.
        WarpPoint.WarpPointData ripple = Program.Warp(overWorld, "WSKB_A02");
        Assert.Equal(("WSKB_A01", null, 0), (ripple.destRoom, ripple.destPos, ripple.uses));
        WarpPoint.WarpPointData normal = new WarpPoint.WarpPointData { destRoom = "WBLA_B01" };
        // Passing true for useNormalWarpLoader must also leave the data untouched.
        overWorld.InitiateSpecialWarp_WarpPoint(null, normal, true);
        Assert.Equal(("WBLA_B01", null, 0), (overWorld.specialWarpData.destRoom, overWorld.specialWarpData.destPos, overWorld.specialWarpData.uses));
    }

    // Each pool alone adds its rooms to the standard targets, each room once, and never wbla_e02.
    [Theory]
    [InlineData(true, false, false, "wbla_b01 wskb_a01 wskb_a02 wssr_w01")]
    [InlineData(false, true, false, "wbla_b01 wskb_a01 wssr_cramped wssr_w01")]
    [InlineData(false, false, true, "wbla_b01 wora_a01 wskb_a01")]
    public void EachPoolAddsItsRoomsOnce(bool dynamic, bool rotted, bool outerRim, string rooms)
    {
        Options.DynamicDestinationsPossible.Value = dynamic;
        Options.RottedDestinationsPossible.Value = rotted;
        Options.OuterRimDestinationsPossible.Value = outerRim;
        Options.Weighting.Value = false;
        List<IGrouping<string, WarpPoint.WarpPointData>> rolled = Warps("WSKB_A01", 400).GroupBy(d => d.destRoom).OrderBy(g => g.Key).ToList();
        Assert.Equal(rooms, string.Join(" ", rolled.Select(g => g.Key)));
        int[] counts = rolled.Select(g => g.Count()).ToArray();
        // With weighting off the draw should be near even, so the largest count must stay under
        // 1.5 times the smallest: counts of 90 and 120 pass (120 < 135), while 80 and 130 fail.
        Assert.True(counts.Max() < 1.5 * counts.Min(), string.Join(" ", counts));
    }

    [Fact]
    public void SourceRoomIsNeverItsOwnTarget()
    {
        Options.OuterRimDestinationsPossible.Value = true;
        Assert.DoesNotContain("wssr_w01", Rooms("WSSR_W01", 200));
    }

    [Fact]
    public void SeededRollIsTheSameWithinACycleAndLeavesTheGameRandomStateAlone()
    {
        // Seeding 42 gives a known generator state, which a consistent-seed roll must put back
        // after use.
        UnityEngine.Random.InitState(42);
        UnityEngine.Random.State before = UnityEngine.Random.state;
        save.cycleNumber = 7;
        IEnumerable<string> RollsInOneCycle() => Enumerable.Range(0, 20).Select(i => Program.Warp(overWorld, "WSKB_A01").destRoom).Distinct().ToList();
        Assert.Single(RollsInOneCycle());
        Assert.Equal(before, UnityEngine.Random.state);

        Options.ConsistentSeed.Value = false;
        // With the seed off, 20 rolls in cycle 7 must give more than one room and move the shared
        // generator.
        Assert.True(RollsInOneCycle().Count() > 1);
        Assert.NotEqual(before, UnityEngine.Random.state);
    }

    [Fact]
    public void ZeroMultiplierRollsOnlyVisitedRegionsWithTheirSpinningTopsMet()
    {
        Options.DynamicDestinationsPossible.Value = Options.RottedDestinationsPossible.Value = false;
        Options.WeightMultiplier.Value = 0;
        // WSKB counts as visited through regionStates; WBLA appears only in a load string, in the
        // slot whose regionStates entry is null.
        save.regionStates = new[] { new RegionState { regionName = "WSKB" }, null };
        save.regionLoadStrings = new[] { null, "REGIONNAME<rgB>WBLA<rgA>LASTCYCLEUPDATED<rgB>3<rgA>" };
        Assert.Equal(new[] { "wskb_a01" }, Rooms("WSKB_A01"));
        // Once spinning top 1 is recorded as met, wbla_b01 joins the rolls.
        save.deathPersistentSaveData.spinningTopEncounters.Add(1);
        Assert.Equal(new[] { "wbla_b01", "wskb_a01" }, Rooms("WSKB_A01"));
    }
}
