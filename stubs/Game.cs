// Stand-in for Rain World, the host game: its world files and indexes, the running game and its
// save, room settings with their placed objects, and the overworld that carries out warps.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Watcher;

public class RainWorld
{
    public Dictionary<float, List<string>> levelDynamicWarpTargets = new Dictionary<float, List<string>>();
    public List<string> levelBadWarpTargets = new List<string>();
    public Dictionary<string, List<string>> regionSpinningTopRooms = new Dictionary<string, List<string>>();
    public PlayerProgression progression = new PlayerProgression();

    // The game starts: it becomes the running game and fills its indexes from the world files.
    public RainWorld()
    {
        RWCustom.Custom.rainWorld = this;
        foreach (string region in File.ReadAllLines(AssetManager.ResolveFilePath("world/regions.txt")))
        {
            foreach (string line in File.ReadAllLines(AssetManager.ResolveFilePath("world/" + region + "/world_" + region + ".txt")))
            {
                if (!line.Contains(" : "))
                {
                    continue;
                }
                string room = line.Split(' ')[0];
                foreach (PlacedObject o in new RoomSettings(room, null, false, false, SlugcatStats.Timeline.Watcher, null).placedObjects)
                {
                    if (o.type == PlacedObject.Type.DynamicWarpTarget)
                    {
                        AddTo(levelDynamicWarpTargets, float.Parse(o.arg), room);
                    }
                    else if (o.type == PlacedObject.Type.BadWarpTarget)
                    {
                        levelBadWarpTargets.Add(room);
                    }
                    else if (o.type == PlacedObject.Type.SpinningTop)
                    {
                        AddTo(regionSpinningTopRooms, region, room + ":" + o.arg);
                    }
                }
            }
        }
    }

    static void AddTo<K>(Dictionary<K, List<string>> index, K key, string entry)
    {
        if (!index.ContainsKey(key))
        {
            index[key] = new List<string>();
        }
        index[key].Add(entry);
    }

    // Runs once when mods are enabled; the mods hook it.
    public void OnModsInit() => On.RainWorld.Run(this, self => { });
}

public class PlayerProgression
{
    public MiscProgressionData miscProgressionData = new MiscProgressionData();

    public class MiscProgressionData
    {
        public int watcherCampaignSeed;
    }
}

public static class AssetManager
{
    // The game's assets stand beside this assembly, their names in lower case.
    public static string ResolveFilePath(string path) =>
        Path.Combine(Path.GetDirectoryName(typeof(AssetManager).Assembly.Location), path.ToLowerInvariant());

    internal static string RoomFile(string room, string ending) =>
        ResolveFilePath("world/" + room.Split('_')[0] + "-rooms/" + room + ending);
}

public class SlugcatStats
{
    public enum Timeline { Watcher }
}

public class Region { }

public class RoomSettings
{
    public List<PlacedObject> placedObjects = new List<PlacedObject>();

    // Each line of the room's settings file is a placed object: type, x, y, then the type's own
    // field (a warp point's destination room, followed by "ripple" for a ripple warp; a dynamic
    // warp target's ripple level; a spinning top's number).
    public RoomSettings(string room, Region region, bool template, bool firstTemplate, SlugcatStats.Timeline timeline, RainWorldGame game)
    {
        string path = AssetManager.RoomFile(room, "_settings.txt");
        if (!File.Exists(path))
        {
            return;
        }
        foreach (string line in File.ReadAllLines(path))
        {
            string[] f = line.Split(' ');
            PlacedObject o = new PlacedObject { type = (PlacedObject.Type)System.Enum.Parse(typeof(PlacedObject.Type), f[0]), pos = new Vector2(float.Parse(f[1]), float.Parse(f[2])), arg = f.Length > 3 ? f[3] : null };
            if (o.type == PlacedObject.Type.WarpPoint)
            {
                o.data = new WarpPoint.WarpPointData { destRoom = o.arg, rippleWarp = f.Length > 4 };
            }
            placedObjects.Add(o);
        }
    }
}

public class PlacedObject
{
    public Type type;
    public Vector2 pos;
    public Data data;
    internal string arg;

    public enum Type { WarpPoint, DynamicWarpTarget, BadWarpTarget, SpinningTop }

    public class Data { }
}

public class RainWorldGame
{
    public RainWorld rainWorld;
    public SlugcatStats.Timeline TimelinePoint;
    public GameSession session;
    public StoryGameSession GetStorySession => session as StoryGameSession;
}

public class GameSession { }

public class StoryGameSession : GameSession
{
    public SaveState saveState = new SaveState();
}

public class SaveState
{
    public int cycleNumber;
    public RegionState[] regionStates = new RegionState[0];
    public string[] regionLoadStrings = new string[0];
    public DeathPersistentSaveData deathPersistentSaveData = new DeathPersistentSaveData();
}

public class RegionState
{
    public string regionName;
}

public class DeathPersistentSaveData
{
    public List<int> spinningTopEncounters = new List<int>();
}

public class World
{
    public RainWorldGame game;
}

public class AbstractRoom
{
    public string name;
    public World world;
}

public class Room
{
    public AbstractRoom abstractRoom;
}

public interface ISpecialWarp
{
    Room getSourceRoom();
}

public class OverWorld
{
    public RainWorldGame game;
    // Where the last special warp was started from, and the data it was started with.
    public ISpecialWarp specialWarpCallback;
    public WarpPoint.WarpPointData specialWarpData;

    public void InitiateSpecialWarp_WarpPoint(ISpecialWarp callback, WarpPoint.WarpPointData warpData, bool useNormalWarpLoader) =>
        On.OverWorld.Run(this, callback, warpData, useNormalWarpLoader, (self, c, d, n) =>
        {
            self.specialWarpCallback = c;
            self.specialWarpData = d;
        });
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;
    }
}

namespace MoreSlugcats
{
    // The mod imports this namespace and calls nothing in it.
    static class Placeholder { }
}
