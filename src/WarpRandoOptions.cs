/*
 * Holds the mod's Remix settings: six Configurable values bound with keys and defaults in the
 * constructor, and a one-tab menu built in Initialize whose checkboxes and dragger edit those
 * values. WarpRando reads them each time a warp is randomised.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace watcher_warp_rando
{
	public partial class WarpRando : BepInEx.BaseUnityPlugin
	{
		// Mod options
		public class WarpRandoOptions : OptionInterface
		{
			/// <summary>
			/// Each of these three flags adds one source of candidates in GetAvailableWarpTargets;
			/// outer rim is the only one off by default.
			/// </summary>
			public readonly Configurable<bool> DynamicDestinationsPossible;
			public readonly Configurable<bool> RottedDestinationsPossible;
			public readonly Configurable<bool> OuterRimDestinationsPossible;
			/// <summary>
			/// When true, the pick uses a seed from campaign seed, room name and cycle instead of
			/// the shared RNG.
			/// </summary>
			public readonly Configurable<bool> ConsistentSeed;
			/// <summary>
			/// Chooses between GetWeightedWarpTargets and GetAvailableWarpTargets at warp time.
			/// </summary>
			public readonly Configurable<bool> Weighting;
			/// <summary>
			/// Number of copies added for each unvisited-region target; the default of 5 makes each
			/// such room five times as likely as a visited one.
			/// </summary>
			public readonly Configurable<int> WeightMultiplier;

			public WarpRandoOptions(BepInEx.BaseUnityPlugin plugin)
			{
				// Extra warp destinations
				DynamicDestinationsPossible = config.Bind<bool>("DYNAMIC_DESTINATIONS_POSSIBLE", true);
				RottedDestinationsPossible = config.Bind<bool>("ROTTED_DESTINATIONS_POSSIBLE", true);
				OuterRimDestinationsPossible = config.Bind<bool>("OUTER_RIM_DESTINATIONS_POSSIBLE", false);

				// Seeding stuff
				ConsistentSeed = config.Bind<bool>("CONSISTENT_SEED", true);

				// Weighting stuff
				Weighting = config.Bind<bool>("WEIGHTING", true);
				WeightMultiplier = config.Bind<int>("WEIGHT_MULTIPLIER", 5);

			}

			/// <summary>
			/// Builds the menu when the options screen needs it; the bound values already exist
			/// from the constructor.
			/// </summary>
			public override void Initialize()
			{
				base.Initialize();
				//Tabs have to be added before using them... so.. otherwise null reference exceptions when they dont exist.
				OpTab MainTab = new OpTab(this, "Options");

				// The tab must be in Tabs before items are added to it.
				this.Tabs = new OpTab[]
				{
				MainTab
				};

				// Each "y -= n" inside the initializer runs in element order, so a question label
				// and its control share one row. The description then sits 25 lower: 560 title,
				// 520 first question, 495 its description.
				float y = 560f; // Increments with each added component.

				UIelement[] UIArrTab0 = new UIelement[]
				{
				//Title
				new OpLabel(10f, y, "WARP RANDOMISER", true),
				new OpLabel(215f, y, "V" + PLUGIN_VERSION, false),

				// Dynamic warp destinations
				new OpLabel(10f, y -= 40, "Include Dynamic Warp Destinations?", false),
				new OpCheckBox(DynamicDestinationsPossible, new Vector2(300f, y)),
				new OpLabel(10f, y -= 25, "-> Include the possible destinations for dynamic warps in the list of possible warp destinations.", false),

				// Rotted regions
				new OpLabel(10f, y -= 40, "Include Rotted Region Warp Destinations?", false),
				new OpCheckBox(RottedDestinationsPossible, new Vector2(300f, y)),
				new OpLabel(10f, y -= 25, "-> Include the rotted vanilla regions in the list of possible warp destinations.", false),

				// Outer Rim
				new OpLabel(10f, y -= 40, "Include Outer Rim Warp Destinations?", false),
				new OpCheckBox(OuterRimDestinationsPossible, new Vector2(300f, y)),
				new OpLabel(10f, y -= 25, "-> Include warps to outer rim in the list of possible warp destinations.", false),

				// Consistent Seeding
				new OpLabel(10f, y -= 40, "Consistent Seeding?", false),
				new OpCheckBox(ConsistentSeed, new Vector2(300f, y)),
				new OpLabel(10f, y -= 25, "-> Seed each warp to be consistent within the same cycle. Utilises the watcher campaign seed.", false),

				// Weighting
				new OpLabel(10f, y -= 40, "Progressive Weighting?", false),
				new OpCheckBox(Weighting, new Vector2(300f, y)),
				new OpLabel(10f, y -= 35, "-> Weight the warp destination randomisation to make it more likely to send you to non-visted regions,\nor regions with echoes.", false),

				// Weighting Scale
				new OpLabel(10f, y -= 40, "Weighting Multiplier", false),
				new OpDragger(WeightMultiplier, new Vector2(300f, y)),
				new OpLabel(10f, y -= 25, "-> The multiplier for the weighting. Higher = more likely to send you to a weighted region.", false)
				};

				// Adds every label and control to the single tab in the array's order.
				MainTab.AddItems(UIArrTab0);
			}
		}
	}
}
