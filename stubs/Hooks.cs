// Stand-in for MonoMod's generated hook events: adding a hook replaces the method, and each call
// runs the newest hook, handed the method as it stood before (earlier hooks included) as orig.
using System;
using Watcher;

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit;

        internal static void Run(global::RainWorld self, orig_OnModsInit body) =>
            Hooks.Wrap(OnModsInit, body, (hook, orig) => s => ((hook_OnModsInit)hook)(orig, s))(self);
    }

    public static class OverWorld
    {
        public delegate void orig_InitiateSpecialWarp_WarpPoint(global::OverWorld self, ISpecialWarp callback, WarpPoint.WarpPointData warpData, bool useNormalWarpLoader);
        public delegate void hook_InitiateSpecialWarp_WarpPoint(orig_InitiateSpecialWarp_WarpPoint orig, global::OverWorld self, ISpecialWarp callback, WarpPoint.WarpPointData warpData, bool useNormalWarpLoader);
        public static event hook_InitiateSpecialWarp_WarpPoint InitiateSpecialWarp_WarpPoint;

        internal static void Run(global::OverWorld self, ISpecialWarp callback, WarpPoint.WarpPointData warpData, bool useNormalWarpLoader, orig_InitiateSpecialWarp_WarpPoint body) =>
            Hooks.Wrap(InitiateSpecialWarp_WarpPoint, body, (hook, orig) => (s, c, d, n) => ((hook_InitiateSpecialWarp_WarpPoint)hook)(orig, s, c, d, n))(self, callback, warpData, useNormalWarpLoader);
    }

    static class Hooks
    {
        // Wraps the method's body in each added hook in turn, so the newest runs first.
        internal static T Wrap<T>(Delegate hooks, T body, Func<Delegate, T, T> wrap)
        {
            foreach (Delegate hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                body = wrap(hook, body);
            }
            return body;
        }
    }
}
