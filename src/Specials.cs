/*
 * Catalogue of the special weapons: each entry gives the weapon index, display label, rarity and
 * optional starting ammo. A static constructor builds a set of the indices for quick membership
 * checks. Labels are matched after spaces are removed and case is ignored.
 */
using System;
using System.Collections.Generic;

namespace ExpandedWeapons
{
    internal sealed class Special
    {
        public readonly byte Index;
        public readonly string Label;
        public readonly byte Rarity;
        /// <summary>
        /// Zero means no override of the weapon's starting bullets.
        /// </summary>
        public readonly int Ammo;

        public Special(byte index, string label, byte rarity, int ammo = 0)
        {
            Index = index;
            Label = label;
            Rarity = rarity;
            Ammo = ammo;
        }
    }

    internal static class Specials
    {
        public const string Category = "Special";

        public static readonly Special[] All =
        {
            new Special(8, "Shield", 6),
            new Special(9, "Fan", 4),
            new Special(11, "Ball", 6),
            new Special(13, "Bow", 8, 5),
            new Special(15, "Lightsaber", 5),
            new Special(18, "Tiny Minigun", 4),
            new Special(28, "Laser Planter", 3),
            new Special(29, "Holy Sword", 2),
            new Special(30, "God Minigun", 1, 200),
            new Special(34, "Lava Whip", 2),
        };

        /// <summary>
        /// Filled from All by the static constructor before any member is used.
        /// </summary>
        private static readonly HashSet<byte> indices;

        static Specials()
        {
            indices = new HashSet<byte>();
            foreach (Special s in All)
            {
                indices.Add(s.Index);
            }
        }

        public static bool IsSpecial(int index)
        {
            // The range check stops the byte cast from wrapping. Without it, 264 would become 8
            // and count as the Shield.
            return index >= 0 && index < 256 && indices.Contains((byte)index);
        }

        /// <summary>
        /// Returns the first entry whose normalised label equals the normalised input, or null if
        /// none does.
        /// </summary>
        public static Special ByLabel(string label)
        {
            string key = Squash(label);
            foreach (Special s in All)
            {
                if (Squash(s.Label) == key)
                {
                    return s;
                }
            }
            return null;
        }

        private static string Squash(string s)
        {
            // " Tiny Minigun " becomes "tinyminigun".
            return s.Trim().Replace(" ", string.Empty).ToLowerInvariant();
        }
    }
}
