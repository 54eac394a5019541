// Stand-in for Remix, the game's mod menu: the options interface, its settings, tabs and items,
// and the registry of the mods' config screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using Menu.Remix.MixedUI;
using UnityEngine;

public static class MachineConnector
{
    static readonly Dictionary<string, OptionInterface> registered = new Dictionary<string, OptionInterface>();

    public static void SetRegisteredOI(string modID, OptionInterface oi) => registered[modID] = oi;

    public static OptionInterface GetRegisteredOI(string modID) => registered.TryGetValue(modID, out OptionInterface oi) ? oi : null;
}

namespace Menu.Remix.MixedUI
{
    public class OptionInterface
    {
        public readonly ConfigHolder config = new ConfigHolder();
        public OpTab[] Tabs;

        // The menu calls this when the mod's config screen opens, then shows Tabs.
        public virtual void Initialize() { }

        public class ConfigHolder
        {
            public readonly Dictionary<string, ConfigurableBase> configurables = new Dictionary<string, ConfigurableBase>();

            public Configurable<T> Bind<T>(string key, T defaultValue)
            {
                Configurable<T> c = new Configurable<T> { key = key, defaultValue = Convert.ToString(defaultValue, CultureInfo.InvariantCulture), Value = defaultValue };
                configurables[key] = c;
                return c;
            }
        }
    }

    // A setting as the menu sees it: its key, and its value as text.
    public abstract class ConfigurableBase
    {
        public string key, defaultValue;
        public abstract string BoxedValue { get; set; }
    }

    public class Configurable<T> : ConfigurableBase
    {
        public T Value;

        public override string BoxedValue
        {
            get => Convert.ToString(Value, CultureInfo.InvariantCulture);
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class OpTab
    {
        public readonly string name;
        public readonly List<UIelement> items = new List<UIelement>();

        public OpTab(OptionInterface owner, string name) => this.name = name;

        public void AddItems(params UIelement[] items) => this.items.AddRange(items);
    }

    public class UIelement
    {
        public Vector2 pos;
    }

    public class OpLabel : UIelement
    {
        public readonly string text;

        public OpLabel(float x, float y, string text, bool bigText)
        {
            pos = new Vector2(x, y);
            this.text = text;
        }
    }

    // An item bound to a setting: the user changes the setting through it.
    public class UIconfig : UIelement
    {
        public readonly ConfigurableBase cfgEntry;

        public UIconfig(ConfigurableBase cfgEntry, Vector2 pos)
        {
            this.cfgEntry = cfgEntry;
            this.pos = pos;
        }
    }

    public class OpCheckBox : UIconfig
    {
        public OpCheckBox(Configurable<bool> config, Vector2 pos) : base(config, pos) { }
    }

    public class OpDragger : UIconfig
    {
        public OpDragger(Configurable<int> config, Vector2 pos) : base(config, pos) { }
    }
}
