/*
 * Replaces the destination of most special warps with a randomly chosen room. At mod init,
 * InitStandardWarpTargets scans each region's world file for rooms with a non-ripple WarpPoint,
 * and the special-handler table and the room blacklist are built. When a warp starts, the hook
 * builds a list of candidate rooms, which may be weighted toward unvisited regions. It picks one
 * entry, either from Unity's shared RNG or from a seed made of the campaign seed, the destination
 * room name and the cycle number. It then rewrites the WarpPointData as a one-use, one-way warp
 * and passes it on to the original method.
 */
using BepInEx;
using Menu;
using MoreSlugcats;
using RWCustom;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Watcher;
using static Watcher.WarpPoint;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;
using Menu.Remix.MixedUI;

namespace watcher_warp_rando
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public partial class WarpRando : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "garbedor.warprando";
        public const string PLUGIN_NAME = "warp randomiser";
        public const string PLUGIN_VERSION = "1.0.1";

        /// <summary>
        /// Built in the constructor; the hook reads its Configurable values on every warp, so
        /// changed settings apply from the next warp.
        /// </summary>
        private WarpRandoOptions Options;
        /// <summary>
        /// Room names keep the case they have in the world files; GetAvailableWarpTargets
        /// lower-cases them before any comparison.
        /// </summary>
        List<string> StandardWarpTargets;
        /// <summary>
        /// Keyed by lower-case room name; a matching target is handed to its function instead of
        /// being looked up through the room's placed objects.
        /// </summary>
        Dictionary<string, Func<WarpPointData, WarpPointData>> SpecialHandlers;
        /// <summary>
        /// Lower-case room names removed from every candidate list after all options have added
        /// their entries.
        /// </summary>
        string[] BlackListedWarps;

        bool DEBUG = false;
        /// <summary>
        /// Assigned at the start of each randomised warp; SetStandardSettings and
        /// GetWeightedWarpTargets read the game through it, so they may only run after that
        /// assignment.
        /// </summary>
        OverWorld OverWorld;

        // Logs only if debug is enabled
        private void DebugLog(string input)
        {
            if (DEBUG)
            {
                Logger.LogDebug(input);
            }
        }
        /// <summary>
        /// The options are created here so that their config bindings exist before OnModsInit
        /// registers them.
        /// </summary>
        public WarpRando()
        {
            Options = new WarpRandoOptions(this);
        }

        private void OnEnable()
        {
            // Each hook receives the original method as a delegate and must invoke it itself, as
            // both handlers below do.
            On.RainWorld.OnModsInit += OnModsInit;
            On.OverWorld.InitiateSpecialWarp_WarpPoint += OnInitiateSpecialWarp_WarpPoint;
        }

        // Runs when the mod loads up
        private void OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            // The game's own mod init runs first, and the world files are read only after it.
            orig.Invoke(self);
            // The returned bool is ignored; if regions.txt is missing, StandardWarpTargets stays
            // empty and candidates come only from the optional sources.
            InitStandardWarpTargets();
            SpecialHandlers = new Dictionary<string, Func<WarpPointData, WarpPointData>>
            {
                { "wssr_cramped", WSSRCramped },
            };
            BlackListedWarps = new string[] { "wbla_e02" };

            try
            {
                // A registration failure is only logged, and the Configurable values bound in the
                // constructor are still read by the hook.
                MachineConnector.SetRegisteredOI(PLUGIN_GUID, Options);
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
            }
        }

        // Good news is that we reroll your warp for wssr_cramped.
        private WarpPointData WSSRCramped(WarpPointData orig)
        {
            // Fixed position and room; RegionString is the prefix before the underscore, as the
            // general path derives it.
            orig.destPos = new Vector2(450, 270);
            orig.RegionString = "wssr";
            orig.destRoom = "wssr_cramped";
            // Runs after destRoom and destPos are filled in, because it ends by passing the data
            // to GetDestCam.
            SetStandardSettings(orig);
            return orig;
        }

        // Sets up standard custom warp settings. This is the same as when echoes spawn.
        public void SetStandardSettings(WarpPointData orig)
        {
            // Reads the OverWorld field, so this needs a warp to be in progress.
            orig.destTimeline = OverWorld.game.TimelinePoint;
            orig.panelPos = Vector2.zero;
            orig.cycleExpiry = Watcher.Watcher.CYCLE_EXPIRY_PLAYER_CREATED_WARP_POINTS;
            // limitedUse with uses of 1 and the three oneWay flags are always set together here,
            // for every randomised destination.
            orig.limitedUse = true;
            orig.uses = 1;
            orig.oneWay = true;
            orig.oneWayEntrance = true;
            orig.oneWayEntranceIdentified = true;
            // Stamps the current cycle number alongside the cycleExpiry set above.
            orig.cycleSpawnedOn = OverWorld.game.GetStorySession.saveState.cycleNumber;
            orig.destCam = GetDestCam(orig);
        }

        // This code runs every time we initiate a special warp.
        private void OnInitiateSpecialWarp_WarpPoint(On.OverWorld.orig_InitiateSpecialWarp_WarpPoint orig, OverWorld self, ISpecialWarp callback, WarpPointData warpData, bool useNormalWarpLoader)
        {
            // Do rando only if it's neither a ripple warp nor a warp using the normal warp loader.
            if (!warpData.rippleWarp && !useNormalWarpLoader)
            {
                // Grab the overworld object
                OverWorld = self;

                // Grab the target list
                List<string> targets;
                // The weighted list contains the same entries as the plain list, but unvisited
                // regions are repeated WeightMultiplier times.
                if (!Options.Weighting.Value)
                {
                    // The source room is passed so that dynamic and outer-rim candidates can
                    // exclude it.
                    targets = GetAvailableWarpTargets(callback.getSourceRoom().abstractRoom);
                }
                else
                {
                    targets = GetWeightedWarpTargets(callback.getSourceRoom().abstractRoom);
                }

                // Chuck the list out to the debug
                StringBuilder warpListBuilder = new StringBuilder();
                foreach (string s in targets)
                {
                    // Leaves a trailing ", "; the result is only used for the debug log.
                    warpListBuilder.Append(s + ", ");
                }
                DebugLog(warpListBuilder.ToString());

                // Roll the target warp from the targets available
                string newTarget;
                if (Options.ConsistentSeed.Value)
                {
                    // The global Unity RNG state is saved and restored, so the seeded roll leaves
                    // every later random roll in the game unchanged.
                    UnityEngine.Random.State prevState = UnityEngine.Random.state;
                    
                    // Seed = campaign seed + RoomNameSeed(original destRoom) + cycle. For example,
                    // destRoom "ab" with cycle 10 gives seed + 195 + 10. The same warp in the same
                    // cycle repeats its pick only while the candidate list is unchanged, and with
                    // weighting on, visiting regions changes that list.
                    UnityEngine.Random.InitState(OverWorld.game.rainWorld.progression.miscProgressionData.watcherCampaignSeed
                        + RoomNameSeed(warpData.destRoom)
                        + OverWorld.game.GetStorySession.saveState.cycleNumber);
                    // The int overload of Range excludes its maximum, so the index falls in
                    // 0..Count-1; repeated entries raise a room's chance.
                    newTarget = targets[UnityEngine.Random.Range(0, targets.Count)];
                    
                    UnityEngine.Random.state = prevState;
                }
                else
                {
                    newTarget = targets[UnityEngine.Random.Range(0, targets.Count)];
                }

                DebugLog("Warp target found: " + newTarget);

                // If the new warp is a special rando target, do its handler.
                if (SpecialHandlers.ContainsKey(newTarget))
                {
                    // The handler's returned data fully replaces the destination; no placed-object
                    // lookup happens for these targets.
                    warpData = SpecialHandlers[newTarget](warpData);
                }
                else // Otherwise warp to another warp point.
                {
                    bool foundTarget = false;
                    // Loads the chosen room's settings for the current timeline to find a landing
                    // position.
                    RoomSettings room = new RoomSettings(newTarget, null, false, false, OverWorld.game.TimelinePoint, OverWorld.game);
                    if (room == null)
                    {
                        DebugLog("Room settings are null!");
                    }
                    else
                    {
                        // Only the first WarpPoint or DynamicWarpTarget object is used; its
                        // position becomes the landing spot.
                        foreach (PlacedObject o in room.placedObjects)
                        {
                            if (o != null && (o.type == PlacedObject.Type.WarpPoint || o.type == PlacedObject.Type.DynamicWarpTarget))
                            {
                                warpData.destPos = o.pos;
                                foundTarget = true;
                                DebugLog("Found target position in room.");
                                break;
                            }
                        }
                        // With no such object, warpData is left as it was and the warp goes to its
                        // original destination.
                        if (foundTarget)
                        {
                            // The region is the text before the first underscore, e.g. "abc_x01"
                            // gives "abc".
                            warpData.RegionString = newTarget.Split('_')[0];
                            warpData.destRoom = newTarget;
                            SetStandardSettings(warpData);
                        }
                    }
                }
            }

            DebugLog("Warp destination set, calling orig.");
            // Runs for every warp, randomised or not, so the game's own warp handling always
            // proceeds.
            orig.Invoke(self, callback, warpData, useNormalWarpLoader);
        }

        // Generates a seed based off the name of the room by summing the byte values of its characters.
        private int RoomNameSeed(string roomName)
        {
            int seed = 0;
            if (roomName != null)
            foreach (char c in roomName)
            {
                // The byte cast keeps the low 8 bits of each char, so "ab" sums to 97 + 98 = 195;
                // a null name gives 0.
                seed += (byte)c;
            }
            return seed;
        }

        // Grabs a list of the available warp targets.
        // Will return the list of StandardWarpTargets combined with the configured additional room types.
        // Will always remove the blacklisted warp destinations from that list.
        private List<string> GetAvailableWarpTargets(AbstractRoom room)
        {
            // Every entry is lower-cased and added once, so later Contains checks and blacklist
            // removal compare lower-case names.
            List<string> list = new List<string>();
            foreach (string s in StandardWarpTargets)
            {
                if (!list.Contains(s.ToLowerInvariant()))
                {
                    list.Add(s.ToLowerInvariant());
                }
            }

            // All dynamic-target lists are flattened regardless of their float key, skipping names
            // starting with "wora", the source room and duplicates.
            if (Options.DynamicDestinationsPossible.Value)
                foreach (KeyValuePair<float, List<string>> pair in Custom.rainWorld.levelDynamicWarpTargets)
                {
                    foreach (string s in pair.Value)
                    {
                        if (!(s.ToLowerInvariant().StartsWith("wora") || s.ToLowerInvariant() == room.name.ToLowerInvariant() || list.Contains(s.ToLowerInvariant())))
                        {
                            list.Add(s.ToLowerInvariant());
                        }
                    }
                }

            if (Options.RottedDestinationsPossible.Value) {
                // Merged with the same lower-casing and duplicate check as the standard targets.
                List<string> rotList = GetAvailableBadWarpTargets(room);
                foreach (string s in rotList)
                {
                    if (!list.Contains(s.ToLowerInvariant()))
                    {
                        list.Add(s.ToLowerInvariant());
                    }
                }
                // This name is a key in SpecialHandlers, so picking it routes to WSSRCramped.
                list.Add("wssr_cramped");
            }

            // The exact complement of the "wora" filter above: only those names, still excluding
            // the source room and duplicates.
            if (Options.OuterRimDestinationsPossible.Value)
                foreach (KeyValuePair<float, List<string>> pair in Custom.rainWorld.levelDynamicWarpTargets)
                {
                    foreach (string s in pair.Value)
                    {
                        if (s.ToLowerInvariant().StartsWith("wora") && s.ToLowerInvariant() != room.name.ToLowerInvariant() && !list.Contains(s.ToLowerInvariant()))
                        {
                            list.Add(s.ToLowerInvariant());
                        }
                    }
                }

            // Applied last, so the blacklist overrides every option.
            foreach (string bl in BlackListedWarps)
            {
                if (list.Contains(bl))
                    list.Remove(bl);
            }

            return list;
        }

        // This function essentially creates duplicate entries in the new warp target list for regions not yet visited
        // and for regions with unencountered echoes.
        private List<string> GetWeightedWarpTargets(AbstractRoom room)
        {
            // Weighting starts from the same filtered list, so options and the blacklist still
            // apply.
            List<string> unweightedTargets = GetAvailableWarpTargets(room);
            List<string> visitedRegions = new List<string>();

            // Grab the regions that have been visited this save
            for (int i = 0; i < room.world.game.GetStorySession.saveState.regionStates.Length; i++)
            {
                // A region with a live state gives its name directly; otherwise its saved load
                // string is parsed.
                if (room.world.game.GetStorySession.saveState.regionStates[i] != null)
                {
                    visitedRegions.Add(room.world.game.GetStorySession.saveState.regionStates[i].regionName.ToLowerInvariant());
                }
                else if (room.world.game.GetStorySession.saveState.regionLoadStrings[i] != null)
                {
                    // Takes the text before the first "<rgA>", splits it on "<rgB>" and uses the
                    // second piece as the region name.
                    visitedRegions.Add(Regex.Split(Regex.Split(room.world.game.GetStorySession.saveState.regionLoadStrings[i], "<rgA>")[0], "<rgB>")[1].ToLowerInvariant());
                }
            }

            // Remove from the visited region list regions with unexplored spinning tops
            foreach (KeyValuePair<string, List<string>> pair in OverWorld.game.rainWorld.regionSpinningTopRooms)
            {
                foreach (string s in pair.Value)
                {
                    // This takes the string in the form "REGION_ROOM:#" and converts it to a standard integer from string
                    int topNumber = int.Parse(s.Split(':')[1], NumberStyles.Any);

                    // If it has not yet been encountered
                    if (!OverWorld.game.GetStorySession.saveState.deathPersistentSaveData.spinningTopEncounters.Contains(topNumber))
                    {
                        // A region with any unencountered spinning top is treated as unvisited,
                        // even if the player has been there.
                        string regionName = s.Split('_')[0].ToLowerInvariant();
                        if (visitedRegions.Contains(regionName))
                            visitedRegions.Remove(regionName);
                    }
                }
            }

            // Duplicate unvisited regions to have a higher chance of being in the target list.
            List<string> weightedTargets = new List<string>();
            foreach (string s in unweightedTargets)
            {
                // Both sides are lower-case region prefixes. With a multiplier of 5, a visited a_1
                // and an unvisited b_1 give [a_1, b_1 ×5], so b_1 is picked 5 times in 6; a
                // multiplier of 0 or less drops unvisited targets.
                if (visitedRegions.Contains(s.Split('_')[0]))
                {
                    weightedTargets.Add(s);
                } else
                    {
                    for (int i = 0; i < Options.WeightMultiplier.Value; i++)
                {
                        weightedTargets.Add(s);
                    }
                }
            }

            return weightedTargets;
        }

        // Grabs all of the non-ripple warp points in the regions, skipping rooms in blacklisted regions.
        bool InitStandardWarpTargets()
        {
            // Rebuilt from scratch on each call.
            StandardWarpTargets = new List<string>();
            string[] regions;
            if (File.Exists(AssetManager.ResolveFilePath(Path.Combine("world", "regions.txt"))))
            {
                regions = File.ReadAllLines(AssetManager.ResolveFilePath(Path.Combine("world", "regions.txt")));
            } else
            {
                return false;
            }

            foreach (string region in regions)
            {
                // Resolves world/<region>/world_<region>.txt for each line of regions.txt.
                string worldFilePath = AssetManager.ResolveFilePath(string.Concat(new string[]
                {
                "world",
                Path.DirectorySeparatorChar.ToString(),
                region,
                Path.DirectorySeparatorChar.ToString(),
                "world_",
                region,
                ".txt"
                }));

                if (File.Exists(worldFilePath))
                {
                    string[] worldFileLines = File.ReadAllLines(worldFilePath);
                    bool inRoomsSegment = false;

                    foreach (string line in worldFileLines)
                    {
                        // Checked before parsing and "ROOMS" after, so neither marker line is
                        // parsed as a room.
                        if (line == "END ROOMS")
                        {
                            inRoomsSegment = false;
                        }
                        if (inRoomsSegment)
                        {
                            // Format: ROOMNAME : IsOffScreenDen Stuff... Something... WarpInfo... ... ... ... ... ...
                            // Here we are taking just the room name from lines between the tokens "ROOMS"
                            // and "END ROOMS" that indicate the start and end of the room list.
                            if (line.Contains(":"))
                            {
                                // The room name is the text before the first " : ".
                                string roomName = Regex.Split(line, " : ")[0];
                                // No game instance is passed, and the Watcher timeline is used,
                                // since no session exists at mod init.
                                RoomSettings room = new RoomSettings(roomName, null, false, false, SlugcatStats.Timeline.Watcher, null);

                                foreach (PlacedObject o in room.placedObjects)
                                {
                                    // The first WarpPoint carrying WarpPointData decides: the loop
                                    // breaks after it whether or not the room was added.
                                    if (o.type == PlacedObject.Type.WarpPoint && o.data is WarpPointData data)
                                    {
                                        if (!(StandardWarpTargets.Contains(roomName) || isBlacklistedRegion(roomName) || data.rippleWarp)) {
                                            StandardWarpTargets.Add(roomName);
                                        }
                                        break;
                                    }
                                }

                            }
                        }

                        if (line == "ROOMS")
                        {
                            inRoomsSegment = true;
                        }
                    }
                }
            }

            DebugLog("Generated list of rooms with warps.");
            return true;
        }

        bool isBlacklistedRegion(string room)
        {
            // Rooms with these six prefixes never enter the standard list; "wora" rooms can still
            // come in through the outer-rim option.
            if (room.ToLowerInvariant().StartsWith("wora") ||
                room.ToLowerInvariant().StartsWith("wsur") ||
                room.ToLowerInvariant().StartsWith("whir") ||
                room.ToLowerInvariant().StartsWith("wdsr") ||
                room.ToLowerInvariant().StartsWith("wgwr") ||
                room.ToLowerInvariant().StartsWith("wssr")
                )
            {
                return true;
            }
            return false;
        }

    }

}
