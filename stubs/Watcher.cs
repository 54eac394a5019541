// Stand-in for the game's Watcher campaign parts: its constants and the warp point object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Watcher
{
    public static class Watcher
    {
        public const int CYCLE_EXPIRY_PLAYER_CREATED_WARP_POINTS = 3;
    }

    // The warp point a player enters; the game hands it to the overworld as the warp's callback.
    public class WarpPoint : ISpecialWarp
    {
        readonly Room room;

        public WarpPoint(Room room) => this.room = room;

        public Room getSourceRoom() => room;

        public class WarpPointData : PlacedObject.Data
        {
            public string destRoom, RegionString;
            public Vector2? destPos;
            public int destCam, cycleExpiry, uses, cycleSpawnedOn;
            public SlugcatStats.Timeline destTimeline;
            public Vector2 panelPos;
            public bool limitedUse, oneWay, oneWayEntrance, oneWayEntranceIdentified, rippleWarp;
        }

        // The rooms a bad warp may lead to, less the outer rim and the room itself.
        public static List<string> GetAvailableBadWarpTargets(AbstractRoom room) =>
            RWCustom.Custom.rainWorld.levelBadWarpTargets.Where(s => !s.StartsWith("WORA", StringComparison.OrdinalIgnoreCase) && !s.Equals(room.name, StringComparison.OrdinalIgnoreCase)).ToList();

        // The destination room's file lists its cameras, "x y" a line; the one whose 1366 x 768
        // view holds destPos is the destination camera.
        public static int GetDestCam(WarpPointData data)
        {
            string path = AssetManager.RoomFile(data.destRoom, ".txt");
            if (data.destPos == null || !File.Exists(path))
            {
                return 0;
            }
            Vector2 p = data.destPos.Value;
            string[] cameras = File.ReadAllLines(path);
            for (int i = 0; i < cameras.Length; i++)
            {
                string[] c = cameras[i].Split(' ');
                float x = float.Parse(c[0]), y = float.Parse(c[1]);
                if (p.x >= x && p.x < x + 1366 && p.y >= y && p.y < y + 768)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
