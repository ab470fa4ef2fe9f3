/*
 * Checks how the mod rewrites the game's enemy health bars. Star glyphs coloured by tier are added
 * to the name and the game's level markers are hidden. A mutation icon, tinted by category, is
 * placed left of the name, and a coloured text label is used when the sprite is missing. The whole
 * bar is switched off while a Stealth creature is hidden. The tests read EnemyHud's private m_huds
 * dictionary through HarmonyLib reflection, so each check runs after UpdateHuds has built or
 * refreshed that creature's HudData entry.
 */
using System;
using System.Collections;
using EliteLevels.Config;
using EliteLevels.Display;
using EliteLevels.Mutations;
using EliteLevels.Shared;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EliteLevels.Tests
{
    public class HudTests
    {
        /// <summary>
        /// HudData is a private nested type of EnemyHud, so it is resolved by name once and reused
        /// to read fields from every bar.
        /// </summary>
        private static readonly Type s_hudData = AccessTools.Inner(typeof(EnemyHud), "HudData");

        /// <summary>
        /// Runs one HUD refresh as seen from the test player with a 0.1 s frame time; bars, and the
        /// mod's changes to them, exist only after it.
        /// </summary>
        private static void UpdateHuds() => EnemyHud.instance.UpdateHuds(TestHost.Player, 0.1f);

        /// <summary>
        /// Looks up the creature's entry in m_huds and returns one of its fields cast to T. A
        /// creature that has no bar yet makes the field read fail.
        /// </summary>
        private static T Bar<T>(Character c, string field)
        {
            var huds = (IDictionary)AccessTools.Field(typeof(EnemyHud), "m_huds").GetValue(EnemyHud.instance);
            return (T)AccessTools.Field(s_hudData, field).GetValue(huds[c]);
        }

        private static string Name(Character c) => Bar<TextMeshProUGUI>(c, "m_name").text;
        /// <summary>
        /// Includes inactive children, so a hidden icon is still found and counted.
        /// </summary>
        private static Image[] Icons(Character c) => Bar<GameObject>(c, "m_gui").GetComponentsInChildren<Image>(true);
        /// <summary>
        /// Formats a colour as #RRGGBB without alpha, so it compares directly with the hex strings
        /// used in the config.
        /// </summary>
        private static string Hex(Color color) => "#" + ColorUtility.ToHtmlStringRGB(color);

        [Fact]
        public void StarredBarsShowTierColouredStarsAndHideTheGamesLevelMarkers()
        {
            TestHost.ClearCreatures();
            var armored = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 2, MutationType.Armored);
            var troll = TestHost.Elite<Humanoid>("Troll", new Vector3(4f, 0f, 4f), 7, MutationType.None);

            UpdateHuds();

            // Two stars use gold; seven stars exceed the five-glyph limit and switch to the
            // ★×count form in purple.
            Assert.Equal("Greydwarf <color=#FFD700>★★</color>", Name(armored));
            Assert.Equal("Troll <color=#B266FF>★×7</color>", Name(troll));
            // A starred bar hides the game's own level-2 and level-3 markers, so only the mod's
            // stars show the level.
            Assert.False(Bar<RectTransform>(armored, "m_level3").gameObject.activeSelf);
            Assert.False(Bar<RectTransform>(armored, "m_level2").gameObject.activeSelf);
        }

        [Fact]
        public void StarTiersUseTheirColourSettingsAndDrawAtMostFiveStars()
        {
            TestHost.ClearCreatures();
            // Overriding ColorTier3 recolours the five- and six-star bars but not the three-star
            // one, which keeps its orange.
            using (TestHost.Set(EliteLevelsConfig.ColorTier3, "#123456"))
            {
                var three = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 3, MutationType.None);
                var five = TestHost.Elite<Humanoid>("Greyling", new Vector3(2f, 0f, 4f), 5, MutationType.None);
                var six = TestHost.Elite<Humanoid>("Troll", new Vector3(4f, 0f, 4f), 6, MutationType.None);

                UpdateHuds();

                Assert.Equal("Greydwarf <color=#FF8C00>★★★</color>", Name(three));
                Assert.Equal("Greyling <color=#123456>★★★★★</color>", Name(five));
                // Six stars are past the five-glyph limit, so the count is written as ★×6.
                Assert.Equal("Troll <color=#123456>★×6</color>", Name(six));
            }
        }

        [Fact]
        public void NoStarsForZeroStarsIneligibleCreaturesOrInactiveBars()
        {
            TestHost.ClearCreatures();
            var plain = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 0, MutationType.None);
            var boss = TestHost.Elite<Character>("Eikthyr", new Vector3(2f, 0f, 4f), 2, MutationType.None);
            var hidden = TestHost.Elite<Humanoid>("Greyling", new Vector3(4f, 0f, 4f), 1, MutationType.None);
            // The Greyling's bar is built at z 4, then the creature is moved to z 100. The next
            // refresh leaves that inactive bar without stars.
            UpdateHuds();
            hidden.transform.position = new Vector3(0f, 0f, 100f);

            // Boar is excluded only inside this scope, so its two stored stars are not drawn.
            using (TestHost.Set(EliteLevelsConfig.ExcludedPrefabs, "Boar"))
            {
                var excluded = TestHost.Elite<Character>("Boar", new Vector3(6f, 0f, 4f), 2, MutationType.None);
                UpdateHuds();

                Assert.Equal("Greydwarf", Name(plain));
                Assert.Equal("Eikthyr", Name(boss));
                // Eikthyr is a boss, so by default its bar is left alone and the game's level-3
                // marker stays visible.
                Assert.True(Bar<RectTransform>(boss, "m_level3").gameObject.activeSelf);
                Assert.Equal("Greyling", Name(hidden));
                Assert.Equal("Boar", Name(excluded));
            }

            // Including bosses makes the same bar show its stored stars on the next refresh.
            using (TestHost.Set(EliteLevelsConfig.IncludeBosses, true))
            {
                UpdateHuds();
                Assert.Equal("Eikthyr <color=#FFD700>★★</color>", Name(boss));
            }
        }

        [Fact]
        public void AMutatedEliteGetsOneReusedTintedIconLeftOfItsName()
        {
            TestHost.ClearCreatures();
            var c = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 2, MutationType.Armored);

            UpdateHuds();

            // All nine mutation icons are loaded, and the log reports the count once.
            Assert.Contains("[Info:EliteLevels] [EliteLevels:아이콘] 9/9개 로드됨.", TestHost.Log());
            Image icon = Assert.Single(Icons(c));
            var name = Bar<TextMeshProUGUI>(c, "m_name");
            Assert.Equal("EliteLevels_MutationIcon", icon.name);
            Assert.Same(name.transform.parent, icon.transform.parent);
            Assert.True(icon.gameObject.activeSelf);
            Assert.NotNull(icon.sprite);
            Assert.Equal("#3B82F6", Hex(icon.color));
            // Glyph height is 36 (font size 36): a 36 × 36 icon, its centre half a width plus a 9 gap left of the name.
            Assert.Equal(36f, icon.rectTransform.sizeDelta.x, 3);
            Assert.Equal(36f, icon.rectTransform.sizeDelta.y, 3);
            Assert.Equal(-27f, icon.transform.position.x - name.transform.position.x, 3);
            // The icon centre sits 10.8 above the name's pivot, which is 0.3 of the 36 glyph
            // height; the font-size-20 test repeats that ratio with 6.
            Assert.Equal(10.8f, icon.transform.position.y - name.transform.position.y, 3);

            // A second refresh must reuse the same Image object instead of adding another.
            UpdateHuds();
            Assert.Same(icon, Assert.Single(Icons(c)));

            // Turning icons off hides the existing icon and leaves the name with stars only, with
            // no text label in its place.
            using (TestHost.Set(EliteLevelsConfig.ShowMutationIcons, false))
            {
                UpdateHuds();
                Assert.False(icon.gameObject.activeSelf);
                Assert.Equal("Greydwarf <color=#FFD700>★★</color>", Name(c));
            }
        }

        [Fact]
        public void IconSizeAndGapFollowTheGlyphHeightAndTheirSettings()
        {
            TestHost.ClearCreatures();
            var c = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 1, MutationType.Undying);
            UpdateHuds();
            var name = Bar<TextMeshProUGUI>(c, "m_name");
            // The name font is shrunk to 20 after the first refresh, so the next refresh has to
            // recompute size and position from the new glyph height.
            name.fontSize = 20f;

            using (TestHost.Set(EliteLevelsConfig.MutationIconScale, 1.5f))
            using (TestHost.Set(EliteLevelsConfig.MutationIconGap, 2f))
                UpdateHuds();

            RectTransform icon = Assert.Single(Icons(c)).rectTransform;
            // Size is glyph height times scale: 20 × 1.5 = 30. The centre then sits 15 (half the
            // width) plus a gap of 10 to the left, and 0.3 × 20 = 6 above.
            Assert.Equal(30f, icon.sizeDelta.x, 3);
            Assert.Equal(30f, icon.sizeDelta.y, 3);
            Assert.Equal(-25f, icon.position.x - name.transform.position.x, 3);
            Assert.Equal(6f, icon.position.y - name.transform.position.y, 3);
        }

        [Fact]
        public void IconsTakeTheirCategoryColourAndUnmutatedElitesGetNone()
        {
            TestHost.ClearCreatures();
            var berserk = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(0f, 0f, 4f), 1, MutationType.Berserk);
            var swift = TestHost.Elite<Humanoid>("Greyling", new Vector3(2f, 0f, 4f), 1, MutationType.Swift);
            var golden = TestHost.Elite<Humanoid>("Troll", new Vector3(4f, 0f, 4f), 1, MutationType.Golden);
            var regen = TestHost.Elite<Character>("Boar", new Vector3(6f, 0f, 4f), 1, MutationType.Regeneration);
            var none = TestHost.Elite<Humanoid>("Greydwarf", new Vector3(8f, 0f, 4f), 2, MutationType.None);

            // An unparsable defensive colour makes the Regeneration icon fall back to white, while
            // the other categories keep their own colours.
            using (TestHost.Set(EliteLevelsConfig.ColorDefensive, "not a colour"))
                UpdateHuds();

            Assert.Equal("#FF3B30", Hex(Assert.Single(Icons(berserk)).color));
            Assert.Equal("#22C55E", Hex(Assert.Single(Icons(swift)).color));
            Assert.Equal("#FFD700", Hex(Assert.Single(Icons(golden)).color));
            Assert.Equal("#FFFFFF", Hex(Assert.Single(Icons(regen)).color));
            // An elite without a mutation gets stars but no icon object at all.
            Assert.Empty(Icons(none));
        }

        [Fact]
        public void AnIconThatCannotBeLoadedBecomesAColouredNameLabel()
        {
            TestHost.ClearCreatures();
            var c = TestHost.Elite<Humanoid>("Greyling", new Vector3(0f, 0f, 4f), 1, MutationType.Smash);
            UpdateHuds();
            Image icon = Assert.Single(Icons(c));

            // The Smash sprite is taken out of the static icon cache to stand for a failed load.
            // It is put back in finally so later tests still find it.
            var cache = (IDictionary)AccessTools.Field(typeof(MutationIcons), "s_cache").GetValue(null);
            object sprite = cache[MutationType.Smash];
            cache.Remove(MutationType.Smash);
            try
            {
                UpdateHuds();
                // Without a sprite the mutation name becomes a coloured label in front of the
                // name, and the icon shown earlier is hidden.
                Assert.Equal("<color=#FF3B30>[Smash]</color> Greyling <color=#FFD700>★</color>", Name(c));
                Assert.False(icon.gameObject.activeSelf);
            }
            finally { cache[MutationType.Smash] = sprite; }
        }

        [Fact]
        public void TheBarOfACreatureHiddenByStealthIsSwitchedOff()
        {
            TestHost.ClearCreatures();
            var c = TestHost.Elite<Character>("Boar", new Vector3(0f, 0f, 10f), 1, MutationType.Stealth);
            UpdateHuds();
            var gui = Bar<GameObject>(c, "m_gui");
            Assert.True(gui.activeSelf);
            Assert.Equal("Boar <color=#FFD700>★</color>", Name(c));

            // The AI is updated once, then time is pushed past the configured stealth delay and
            // the AI updated again, which hides the creature and switches its bar off.
            var ai = c.GetComponent<MonsterAI>();
            ai.UpdateAI(0.1f);
            UnityEngine.Time.time += EliteLevelsConfig.StealthDelaySeconds.Value + 0.1f;
            ai.UpdateAI(0.1f);
            UpdateHuds();

            Assert.False(gui.activeSelf);

            // After the stealth duration passes and the AI updates again, the hiding ends and the
            // same bar object is switched back on.
            UnityEngine.Time.time += EliteLevelsConfig.StealthDurationSeconds.Value + 0.1f;
            ai.UpdateAI(0.1f);
            UpdateHuds();
            Assert.True(gui.activeSelf);
        }
    }
}
