using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ExpandedWeapons
{
    /// <summary>
    /// A "Special" row on the weapon page, so the newly discovered weapons sit
    /// apart from the game's own rather than being scattered among them. The
    /// row is a copy of the bottom category, with one toggle per Special.
    /// </summary>
    [HarmonyPatch(typeof(WeaponSelectionHandler), "Start")]
    internal static class MenuRow
    {
        // How much closer together the rows are spaced to make room.
        const float RowSqueeze = 0.9f;
        const float Box = 15f;        // a toggle's clickable box
        const float BoxToText = 8f;   // clear space between them
        const float Gap = 37f;        // between two toggles
        const float GridStart = -22f; // left edge of the row
        const float GridEnd = 1426f;  // right edge of the row (1448 wide)

        /// <summary>
        /// This runs before Start, so the row exists when the handler first reads its toggles. A
        /// failure is only logged, so the menu still opens without the row.
        /// </summary>
        static void Prefix(WeaponSelectionHandler __instance) { try { Build(__instance); } catch (System.Exception e) { Plugin.Log.LogError($"Couldn't add the Special row: {e}"); } }

        static void Build(WeaponSelectionHandler handler)
        {
            var rows = handler.GetComponentsInChildren<WeaponCategoryTAG>();
            // At least two rows are needed, because the spacing step below divides by rows.Length
            // - 1.
            if (rows.Length < 2) { Plugin.Log.LogError("Weapon menu not found."); return; }

            // the bottom category is copied whole, its toggle and grid among
            // them, and placed after it
            var source = rows[rows.Length - 1];
            var sourceTransform = source.transform;
            var rowParent = sourceTransform.parent;
            var row = Object.Instantiate(source.gameObject, rowParent, false);
            row.name = Specials.Category;
            row.transform.SetSiblingIndex(sourceTransform.GetSiblingIndex() + 1);

            var category = row.transform.Find("Toggle").GetComponent<Toggle>();
            category.GetComponentInChildren<TextMeshProUGUI>().text = Specials.Category.ToUpperInvariant();

            // The existing rows are squeezed closer together, and the Special
            // row placed one step after the last of them.
            var first = (RectTransform)rows[0].transform;
            // Four rows at y 0 and -300 give a step of -100 * 0.9 = -90. The rows move to -90,
            // -180 and -270, and Special goes to -360.
            var step = (((RectTransform)sourceTransform).anchoredPosition - first.anchoredPosition)
                / (rows.Length - 1) * RowSqueeze;
            for (int i = 1; i < rows.Length; i++)
                ((RectTransform)rows[i].transform).anchoredPosition = first.anchoredPosition + step * i;
            ((RectTransform)row.transform).anchoredPosition = first.anchoredPosition + step * rows.Length;

            // Left and Right are relinked along each existing grid in order
            // of x position.
            foreach (var r in rows) Rechain(r.transform.Find("Grid"));

            // The copied grid is given one toggle per Special.
            var grid = row.transform.Find("Grid");
            var toggles = FillGrid(grid);

            // The layout follows from the labels, since the boxes, the text
            // beside them and the gaps all have to fit along the same row.
            LayOut(toggles);

            // The row above comes from the source's grid, because the copy's grid now holds the
            // new toggles.
            Wire(toggles, category, sourceTransform.Find("Grid").GetComponentsInChildren<Toggle>(true), rowParent.GetComponentInChildren<Button>());
        }

        /// <summary>
        /// One toggle per Special: the last one is copied while there are too
        /// few, and those past Specials.All.Length are destroyed. Each is named
        /// and labelled after its Special and switched off.
        /// </summary>
        static List<Toggle> FillGrid(Transform grid)
        {
            var toggles = new List<Toggle>(grid.GetComponentsInChildren<Toggle>(true));
            while (toggles.Count < Specials.All.Length)
            {
                // The template is the last toggle, so the copied grid must hold at least one.
                // Otherwise the index is -1 and throws, and Prefix logs it.
                var template = toggles[toggles.Count - 1];
                toggles.Add(Object.Instantiate(template.gameObject, template.transform.parent, false).GetComponent<Toggle>());
            }
            // DestroyImmediate is used so that later GetComponentsInChildren calls in this frame
            // no longer find the extras.
            for (int i = toggles.Count - 1; i >= Specials.All.Length; i--) { Object.DestroyImmediate(toggles[i].gameObject); toggles.RemoveAt(i); }
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i].gameObject.name = Specials.All[i].Label;
                toggles[i].GetComponentInChildren<TextMeshProUGUI>().text = Specials.All[i].Label.ToUpperInvariant();
                toggles[i].isOn = false;
            }
            return toggles;
        }

        /// <summary>
        /// Each toggle is given a width of its own to match its text, and all
        /// of them are laid out in one line with a gap between two. The text is
        /// made smaller when the labels would not otherwise fit the row.
        /// </summary>
        static void LayOut(List<Toggle> toggles)
        {
            var texts = new TextMeshProUGUI[toggles.Count];
            var width = new float[toggles.Count];
            float allText = 0f;
            for (int i = 0; i < toggles.Count; i++)
            {
                texts[i] = toggles[i].GetComponentInChildren<TextMeshProUGUI>();
                // no wrapping: the box is sized for the one line, so it has to
                // stay there however many spaces the name happens to contain
                texts[i].enableWordWrapping = false;
                width[i] = texts[i].GetPreferredValues(texts[i].text).x;
                allText += width[i];
            }
            float all = toggles.Count * (Box + BoxToText) + (toggles.Count - 1) * Gap;
            // Ten toggles take 10 * 23 + 9 * 37 = 563, which leaves 1448 - 563 = 885 for text.
            // With 1000 of text, squeeze is 0.885. It is capped at 1, so text never grows, and
            // zero text width gives infinity and therefore 1.
            float squeeze = Mathf.Min(1f, (GridEnd - GridStart - all) / allText);

            float x = GridStart;
            for (int i = 0; i < toggles.Count; i++)
            {
                float text = width[i] * squeeze;
                float total = Box + BoxToText + text;

                var rt = (RectTransform)toggles[i].transform;
                rt.sizeDelta = new Vector2(total, rt.sizeDelta.y);
                rt.anchoredPosition = new Vector2(x + total / 2f, rt.anchoredPosition.y);

                // the box sits at the toggle's left edge
                var background = (RectTransform)toggles[i].transform.Find("Background");
                if (background != null)
                    background.anchoredPosition = new Vector2(-total / 2f + Box / 2f, background.anchoredPosition.y);

                // The font scales by the same factor as the measured width, so the text fits the
                // width given.
                texts[i].fontSize *= squeeze;
                var t = texts[i].rectTransform;
                // a little wider than the squeezed text, so it is not cut off if
                // a glyph comes out marginally wider than estimated from here
                float textBox = text + 10f;
                t.sizeDelta = new Vector2(textBox, t.sizeDelta.y);
                t.anchoredPosition = new Vector2(-total / 2f + Box + BoxToText + textBox / 2f, t.anchoredPosition.y);

                x += total + Gap;
            }
        }

        /// <summary>
        /// Links the new toggles to each other, to the category toggle, to the
        /// nearest toggle of the row above and to the back button, and the row
        /// above down to them.
        /// </summary>
        static void Wire(List<Toggle> toggles, Toggle category, Toggle[] above, Button back)
        {
            for (int i = 0; i < toggles.Count; i++)
            {
                var n = toggles[i].navigation;
                n.mode = Navigation.Mode.Explicit;

                n.selectOnLeft = i > 0 ? toggles[i - 1] : category;
                // The last toggle has no right neighbour.
                n.selectOnRight = i < toggles.Count - 1 ? toggles[i + 1] : null;
                n.selectOnUp = Nearest(above, toggles[i]);
                n.selectOnDown = back;
                toggles[i].navigation = n;
            }

            // Down from the row above goes to the nearest new toggle.
            foreach (var other in above)
            {
                var n = other.navigation;
                // Toggles on automatic navigation are left alone.
                if (n.mode != Navigation.Mode.Explicit) continue;

                n.selectOnDown = Nearest(toggles.ToArray(), other);
                other.navigation = n;
            }

            // Up from the back button goes to the Special category.
            if (back != null)
            {
                var n = back.navigation;
                // Only explicit navigation is changed; automatic navigation already finds its own
                // target.
                if (n.mode == Navigation.Mode.Explicit) { n.selectOnUp = category; back.navigation = n; }
            }
        }

        /// <summary>
        /// Links Left and Right along a grid in order of x position.
        /// </summary>
        static void Rechain(Transform grid)
        {
            if (grid == null) return;
            var toggles = new List<Toggle>(grid.GetComponentsInChildren<Toggle>(true));
            toggles.Sort((a, b) => ((RectTransform)a.transform).anchoredPosition.x.CompareTo(((RectTransform)b.transform).anchoredPosition.x));
            for (int i = 0; i < toggles.Count; i++)
            {
                var n = toggles[i].navigation;
                if (n.mode != Navigation.Mode.Explicit) continue;
                if (i > 0) n.selectOnLeft = toggles[i - 1];
                if (i < toggles.Count - 1) n.selectOnRight = toggles[i + 1];
                toggles[i].navigation = n;
            }
        }

        /// <summary>
        /// This returns null when there are no candidates, which clears that direction.
        /// </summary>
        static Selectable Nearest(Toggle[] candidates, Toggle to)
        {
            Toggle best = null; float bestDistance = float.MaxValue;
            float px = ((RectTransform)to.transform).anchoredPosition.x;
            foreach (var c in candidates)
            {
                float d = Mathf.Abs(((RectTransform)c.transform).anchoredPosition.x - px);
                if (d < bestDistance) { bestDistance = d; best = c; }
            }
            return best;
        }
    }

    /// <summary>
    /// Turns a Special's page entry, found by its label, into the player's
    /// weapon in that Special's slot.
    /// </summary>
    [HarmonyPatch(typeof(WeaponSelectionHandler), "GetWeaponObjectFromPlayer")]
    internal static class SpecialLookup
    {
        static bool Prefix(string weaponName, ref byte index, ref Weapon __result, GameObject ___m_PlayerObject)
        {
            var special = Specials.ByLabel(weaponName);
            // Names that are not Specials go to the game's own lookup.
            if (special == null) return true;

            var weapon = Spawning.FindWeapon(___m_PlayerObject, special.Index);
            // When the weapon is missing, the original runs instead of returning a null weapon.
            if (weapon == null) { Plugin.Log.LogError($"No weapon {special.Index} on the player."); return true; }

            index = special.Index;
            __result = weapon;
            return false;
        }
    }
}
