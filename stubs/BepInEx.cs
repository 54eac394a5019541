// Stand-in for BepInEx, the plug-in loader: the plug-in base class, its attribute and its log.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    public class BaseUnityPlugin
    {
        protected Logging.ManualLogSource Logger = new Logging.ManualLogSource();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogDebug(object data) => Console.WriteLine("[Debug] " + data);
        public void LogError(object data) => Console.Error.WriteLine("[Error] " + data);
    }
}
