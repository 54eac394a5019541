// Runs the mod, doing the host's part on the stand-in world. It starts the game, creates and enables
// the plug-in as BepInEx and Unity do, runs OnModsInit, then takes its arguments in order:
//   --options          open the mod's options screen as Remix does and print it
//   KEY=VALUE          change the setting KEY as the menu does
//   --cycle N, --seed N, --visited WSKB,WBLA, --tops 1,2   set the save
//   ROOM               enter the room's warp point and print what reached the game
using System;
using System.Linq;
using System.Reflection;
using Menu.Remix.MixedUI;
using UnityEngine;
using Watcher;
using watcher_warp_rando;

public static class Program
{
    public static OverWorld Start()
    {
        RainWorldGame game = new RainWorldGame { rainWorld = new RainWorld(), TimelinePoint = SlugcatStats.Timeline.Watcher, session = new StoryGameSession() };
        WarpRando plugin = new WarpRando();
        typeof(WarpRando).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        game.rainWorld.OnModsInit();
        return new OverWorld { game = game };
    }

    public static OptionInterface Options => MachineConnector.GetRegisteredOI(WarpRando.PLUGIN_GUID);

    // The player enters the room's first warp point; gives the data that reached the game, or
    // null where the room has no warp point.
    public static WarpPoint.WarpPointData Warp(OverWorld overWorld, string room)
    {
        PlacedObject warp = new RoomSettings(room, null, false, false, overWorld.game.TimelinePoint, overWorld.game).placedObjects.FirstOrDefault(o => o.type == PlacedObject.Type.WarpPoint);
        if (warp == null)
        {
            return null;
        }
        Room source = new Room { abstractRoom = new AbstractRoom { name = room.ToUpperInvariant(), world = new World { game = overWorld.game } } };
        overWorld.InitiateSpecialWarp_WarpPoint(new WarpPoint(source), (WarpPoint.WarpPointData)warp.data, false);
        return overWorld.specialWarpData;
    }

    static string Show(Vector2? v) => v == null ? "none" : $"({v.Value.x}, {v.Value.y})";

    static void Main(string[] args)
    {
        OverWorld overWorld = Start();
        SaveState save = overWorld.game.GetStorySession.saveState;
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if (arg == "--options")
            {
                Options.Initialize();
                foreach (OpTab tab in Options.Tabs)
                {
                    Console.WriteLine("Tab " + tab.name);
                    foreach (UIelement item in tab.items)
                    {
                        Console.WriteLine($"  {item.GetType().Name} at {Show(item.pos)}: " + (item is UIconfig c ? $"{c.cfgEntry.key} = {c.cfgEntry.BoxedValue}" : ((OpLabel)item).text));
                    }
                }
            }
            else if (arg == "--cycle")
            {
                save.cycleNumber = int.Parse(args[++i]);
            }
            else if (arg == "--seed")
            {
                overWorld.game.rainWorld.progression.miscProgressionData.watcherCampaignSeed = int.Parse(args[++i]);
            }
            else if (arg == "--visited")
            {
                save.regionStates = args[++i].Split(',').Select(r => new RegionState { regionName = r }).ToArray();
                save.regionLoadStrings = new string[save.regionStates.Length];
            }
            else if (arg == "--tops")
            {
                save.deathPersistentSaveData.spinningTopEncounters.AddRange(args[++i].Split(',').Select(int.Parse));
            }
            else if (arg.Contains('='))
            {
                string[] kv = arg.Split('=', 2);
                if (Options.config.configurables.TryGetValue(kv[0], out ConfigurableBase setting))
                {
                    setting.BoxedValue = kv[1];
                    Console.WriteLine($"{kv[0]} = {setting.BoxedValue}");
                }
                else
                {
                    Console.WriteLine("Unknown setting, skipped: " + kv[0]);
                }
            }
            else
            {
                WarpPoint.WarpPointData d = Warp(overWorld, arg);
                Console.WriteLine(d == null ? arg + ": no warp point" : $"{arg} -> destRoom {d.destRoom}, RegionString {d.RegionString}, destPos {Show(d.destPos)}, destCam {d.destCam}, uses {d.uses}, oneWay {d.oneWay}, cycleExpiry {d.cycleExpiry}, cycleSpawnedOn {d.cycleSpawnedOn}");
            }
        }
    }
}
