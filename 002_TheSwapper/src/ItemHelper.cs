/*
 * Maps item types to the string keys stored as item progress in the current profile, and wraps
 * adding, removing, testing and toggling those keys. Every method resolves the type through
 * GetItemName first. An unmapped type logs a warning and makes the call do nothing or return
 * false. InverseAllItemProgressKeys works on all six mapped keys together.
 */
using System;
using System.Collections.Generic;
using TE;

namespace TheSwapper
{
    public static class ItemHelper
    {
        /// <summary>
        /// Filled in the static constructor; keys are the item classes, values the profile key
        /// strings.
        /// </summary>
        static readonly Dictionary<Type, string> itemNames;

        static ItemHelper()
        {
            itemNames = new Dictionary<Type,string>();
            
            itemNames.Add(typeof(SwapperDevice), "swapperdevice");
            itemNames.Add(typeof(MapDeviceCollectible), "mapdevice");
            itemNames.Add(typeof(OxygenTankCollectible), "oxygentank");
            itemNames.Add(typeof(RadiationProtectionCollectible), "radiationprotection");
            itemNames.Add(typeof(TeslaSuitCollectible), "teslasuit");
            itemNames.Add(typeof(SwappingPowerupCollectible), "swappingpowerup");
        }

        /// <summary>
        /// Unmapped types are skipped, apart from the warning logged by GetItemName.
        /// </summary>
        public static void AddItemProgressKey(Type itemType)
        {
            string itemName = GetItemName(itemType);

            if (itemName != null)
                ProfileManager.CurrentProfile.AddItemProgressKey(itemName);
        }

        public static void RemoveItemProgressKey(Type itemType)
        {
            string itemName = GetItemName(itemType);

            if (itemName != null)
                ProfileManager.CurrentProfile.RemoveItemProgressKey(itemName);
        }

        public static bool HasItemProgressKey(Type itemType)
        {
            string itemName = GetItemName(itemType);

            if (itemName == null)
                return false;
            else
                return ProfileManager.CurrentProfile.IsItemProgressKeyAvailable(itemName);
        }

        public static void SetHasItemProgressKey(Type itemType, bool has)
        {
            string itemName = GetItemName(itemType);

            if (itemName != null)
            {
                if (has)
                    ProfileManager.CurrentProfile.AddItemProgressKey(itemName);
                else
                    ProfileManager.CurrentProfile.RemoveItemProgressKey(itemName);
            }
        }

        /// <summary>
        /// Returns the state after the toggle: true when the key was just added, false when it was
        /// removed or the type is unmapped.
        /// </summary>
        public static bool InverseItemProgressKey(Type itemType)
        {
            string itemName = GetItemName(itemType);

            if (itemName != null)
            {
                bool has = ProfileManager.CurrentProfile.IsItemProgressKeyAvailable(itemName);

                if (!has)
                {
                    ProfileManager.CurrentProfile.AddItemProgressKey(itemName);
                    return true;
                }
                else
                {
                    ProfileManager.CurrentProfile.RemoveItemProgressKey(itemName);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// All-or-nothing toggle: if any of the six keys is present, all are removed, otherwise all
        /// are added. With only mapdevice present, the first loop stops there and the second
        /// removes all six.
        /// </summary>
        public static void InverseAllItemProgressKeys()
        {
            bool has = false;

            foreach (var item in itemNames)
            {
                var itemName = item.Value;
                has = ProfileManager.CurrentProfile.IsItemProgressKeyAvailable(itemName);

                if (has)
                    break;
            }

            foreach (var item in itemNames)
            {
                var itemName = item.Value;
                if (has)
                    ProfileManager.CurrentProfile.RemoveItemProgressKey(itemName);
                else
                    ProfileManager.CurrentProfile.AddItemProgressKey(itemName);
            }
        }
        /// <summary>
        /// Returns null for an unmapped type, since TryGetValue leaves the string at its default;
        /// callers test for that null.
        /// </summary>
        public static string GetItemName(Type type)
        {
            string itemName;
            bool found = itemNames.TryGetValue(type, out itemName);
            
            if (!found)
            {
                Log.Write("Could not find itemName for item of type " + type.Name + " in ItemHelper.", DebugLevel.Warning);
            }

            return itemName;
        }
    }
}
