/*
 * Drives the RestedRites plug-in through the ExampleHost Game and World helpers to check trophy
 * attunement from end to end: using a trophy on an item stand, the saved attunement list, the
 * rested status and its stat modifiers, hover and item tooltips, the item stand recipes, the
 * public query calls and the feedback effects. Each test creates its own Game in a using
 * declaration, so it is disposed when the test ends. A Game can take config text in section and
 * key form to switch a feature off. Most checks read the player's custom data, the text the game
 * would show, or the lines gathered in Game.Output.
 */
using System.Linq;
using ExampleHost;
using HarmonyLib;
using RestedRites.Patches;
using RestedRites.Rites;
using RestedRites.Services;
using UnityEngine;
using Xunit;

namespace RestedRites.Tests
{
    public class AttunementTests
    {
        /// <summary>
        /// Hover text of a stand holding the boar trophy; {0} is the verb ("Attune" before,
        /// "Attuned" after) and {1} the number of the set's four pieces that are active, so the two
        /// uses format it with ("Attune", 0) and ("Attuned", 1).
        /// </summary>
        private const string BoarHover = "Item stand (Boar trophy)\n[<color=yellow><b>Hold E</b></color>] Take\n"
            + "[<color=yellow><b>Shift + E</b></color>] {0}: <color=#00FFFF>Gluttonous Digestion</color>\n"
            + "Rite: <color=#80FF80>+50% Food Duration</color>\nSet: <color=#00FFFF>Pioneers of the Wilds</color> ({1}/4 Active)";

        /// <summary>
        /// Raw saved attunement text, or null when the key was never written; the tests show it as
        /// trophy prefab names joined by commas, newest first.
        /// </summary>
        private static string Attuned(Player player) => player.m_customData.TryGetValue(AttunementManager.CustomDataKey, out string value) ? value : null;

        [Fact]
        public void ShiftUseAttunesTheTrophyKeepsItOnTheStandAndGivesFeedback()
        {
            using var game = new Game();
            ItemStand stand = game.Mount("TrophyBoar");
            // Attuning returns false and leaves the trophy on the stand, while a plain take
            // returns true and empties it, as the plain-use test shows.
            Assert.False(World.ShiftUse(stand));

            Assert.Equal("TrophyBoar", Attuned(game.Player));
            Assert.True(stand.HaveAttachment());
            Assert.Contains("[RestedRites] Player attuned rite 'Gluttonous Digestion' (TrophyBoar): Attuned: Gluttonous Digestion (Boar)", game.Output);
            Assert.Contains("[Effect] sfx_lore(Clone)", game.Output);
            Assert.Contains("[DamageText Bonus] * Attuned: Gluttonous Digestion *", game.Output);
            // m_visualItem is private, so Traverse reads it to reach the displayed trophy; the
            // flasher component is matched by its type name.
            GameObject shown = Traverse.Create(stand).Field<GameObject>("m_visualItem").Value;
            Assert.Contains(shown.GetComponents<MonoBehaviour>(), c => c.GetType().Name == "TrophyEmissionFlasher");
            Assert.True(shown.GetComponent<Light>().enabled);
        }

        [Fact]
        public void TheAlternateUseAttunesAndTheStandsOwnEffectsPlay()
        {
            using var game = new Game();
            ItemStand stand = game.Mount("TrophyForestTroll");
            // Giving the stand an effect of its own makes that effect play in place of the default
            // sfx_lore feedback, which the last assertion rules out.
            stand.m_effects.m_effectPrefabs = new[] { ZNetScene.instance.GetPrefab("vfx_Frost") };
            // The third argument selects the alternate use. The mounted prefab is
            // TrophyForestTroll, yet the name saved is TrophyFrostTroll.
            stand.Interact(game.Player, false, true);

            Assert.Equal("TrophyFrostTroll", Attuned(game.Player));
            Assert.Contains("[Effect] vfx_Frost(Clone)", game.Output);
            Assert.DoesNotContain("sfx_lore", game.Output);
        }

        [Fact]
        public void PlainUseAHoldAndItemsWithoutARiteKeepTheGamesBehaviour()
        {
            using var game = new Game();
            ItemStand stand = game.Mount("TrophyBoar");
            // A hold use (second argument true) returns false and takes nothing; only the plain
            // use takes the trophy.
            Assert.False(stand.Interact(game.Player, true, false));
            Assert.True(stand.HaveAttachment());
            Assert.True(stand.Interact(game.Player, false, false));
            Assert.False(stand.HaveAttachment());

            ItemStand other = game.Mount("TrophyEikthyr");
            // A trophy with no rite falls through to the game's take on Shift-use, and nothing is
            // saved.
            Assert.True(World.ShiftUse(other));
            Assert.False(other.HaveAttachment());
            Assert.Null(Attuned(game.Player));
        }

        [Fact]
        public void AttuningKeepsFourInOrderNewestFirstAndMovesAReattunedOneToTheFront()
        {
            using var game = new Game();
            foreach (string trophy in new[] { "TrophyBoar", "TrophyDeer", "TrophyNeck", "TrophyHare", "TrophyLox" })
            {
                Assert.True(AttunementManager.AttuneTrophy(game.Player, trophy, out _));
            }
            // Five attunements into a list of four: Boar, the oldest, is dropped, leaving Lox,
            // Hare, Neck, Deer.
            Assert.Equal("TrophyLox,TrophyHare,TrophyNeck,TrophyDeer", Attuned(game.Player));

            // Names match without regard to case; re-attuning Neck moves it to the front and drops
            // nothing, since it was already held. The message has the form "Attuned: rite (short
            // name)".
            Assert.True(AttunementManager.AttuneTrophy(game.Player, "trophyneck", out string message));
            Assert.Equal("Attuned: Forager's Eye (Neck)", message);
            Assert.Equal("TrophyNeck,TrophyLox,TrophyHare,TrophyDeer", Attuned(game.Player));

            Assert.False(AttunementManager.AttuneTrophy(game.Player, "TrophyEikthyr", out message));
            Assert.Equal("'TrophyEikthyr' is not a recognized trophy rite.", message);
        }

        [Fact]
        public void TheSavedListSkipsEmptyMalformedAndDuplicateEntriesAndStopsAtFour()
        {
            using var game = new Game();
            // Read in order: TrophyBoar is kept; the empty entry, " trophyboar " (a repeat of
            // Boar) and ":x" give nothing; "TrophyDeer:extra" yields TrophyDeer; Neck and Hare
            // fill the list to four, so Lox is cut.
            game.Player.m_customData[AttunementManager.CustomDataKey] = "TrophyBoar,, trophyboar ,:x,TrophyDeer:extra,TrophyNeck,TrophyHare,TrophyLox";
            Assert.Equal(new[] { "TrophyBoar", "TrophyDeer", "TrophyNeck", "TrophyHare" }, AttunementManager.GetAttunedTrophies(game.Player));
        }

        [Fact]
        public void AttuningWhileRestedRenamesRestedAndAppliesTheBonusAtOnce()
        {
            using var game = new Game();
            // Resting at 5 and letting one unit of time pass gives the rested effect named "Rested
            // 5", the state the rename is checked against.
            World.Rest(5);
            World.Advance(1f);
            Assert.Equal("Rested 5", game.Rested.m_name);

            // Attuning while already rested must act at once: the name gains " (Boar)" and a
            // modifier labelled with the rite's name is present without a second rest.
            game.Attune("TrophyBoar");
            Assert.Equal("Rested 5 (Boar)", game.Rested.m_name);
            Assert.Contains(VikingLib.Stats.CharacterStatManager.GetModifiers(game.Player), m => m.Label == "Gluttonous Digestion");
        }

        [Fact]
        public void TheStandsHoverTextShowsTheRiteAndItsSet()
        {
            using var game = new Game();
            ItemStand stand = game.Mount("TrophyBoar");
            // Before attuning, the rite is offered ("Attune") and none of the set is active.
            Assert.Equal(string.Format(BoarHover, "Attune", 0), stand.GetHoverText());

            World.ShiftUse(stand);
            World.Rest(5);
            World.Advance(1f);
            Assert.Equal(string.Format(BoarHover, "Attuned", 1), stand.GetHoverText());

            // An empty stand and a trophy with no rite keep the game's plain hover text.
            Assert.Equal("Item stand ( Empty )\n[<color=yellow><b>E</b></color>] Attach", World.PlaceItemStand(Vector3.zero).GetHoverText());
            Assert.Equal("Item stand ( Eikthyr trophy )\n[<color=yellow><b>E</b></color>] Take", game.Mount("TrophyEikthyr").GetHoverText());
        }

        [Fact]
        public void APrefabNamedAsACloneIsFoundByItsOriginalName()
        {
            using var game = new Game();
            // The registered prefab is itself a clone, so the stand reports "TrophyBoar(Clone)";
            // GetAttachedItemPrefab must strip the suffix for the attunement to find the Boar
            // rite.
            GameObject clone = Object.Instantiate(ObjectDB.instance.GetItemPrefab("TrophyBoar"), Vector3.zero, Quaternion.identity);
            ObjectDB.instance.m_items.Add(clone);
            var item = new ItemDrop.ItemData { m_shared = World.Item("TrophyBoar").m_shared, m_dropPrefab = clone };
            ItemStand stand = World.PlaceItemStand(Vector3.zero);
            stand.UseItem(game.Player, item);

            Assert.Equal("TrophyBoar(Clone)", ObjectDB.instance.GetItemPrefab(stand.GetAttachedItem()).name);
            Assert.Equal("TrophyBoar", ItemStandPatch.GetAttachedItemPrefab(stand));
            World.ShiftUse(stand);
            Assert.Equal("TrophyBoar", Attuned(game.Player));
        }

        [Fact]
        public void ATrophysTooltipGainsItsRiteAndSetLinesMarkedByTheActiveCount()
        {
            using var game = new Game();
            // The tooltip as the game would build it for one item; the arguments beyond the item
            // are the same in every call here.
            string Tooltip(string prefab) => ItemDrop.ItemData.GetTooltip(World.Item(prefab), 1, false, 0f, -1, false);

            // Unattuned: the rite line, then the set header at 0/4 with each bonus greyed and
            // tagged "[Requires N]" for the piece count it needs.
            Assert.Equal("$item_trophy_boar_description\n\n<color=#FFD700><b>Rested Rite: Gluttonous Digestion</b></color>\n"
                + "<color=#80FF80>Base Power: +50% Food Duration</color>\n\n<color=#00FFFF><b>Set: Pioneers of the Wilds (0/4 Active)</b></color>\n"
                + "<color=#A0A0A0>• (2) +15% Sprint Stamina Efficiency when carry weight is below 50% <color=#A0A0A0>[Requires 2]</color></color>\n"
                + "<color=#A0A0A0>• (3) +5% Double gather & drop roll yield <color=#A0A0A0>[Requires 3]</color></color>\n"
                + "<color=#A0A0A0>• (4) +25% Movement Speed <color=#A0A0A0>[Requires 4]</color></color>", Tooltip("TrophyBoar"));

            // With Boar and Deer attuned and rested, two pieces are active, so the (2) bonus shows
            // [ACTIVE] and the (3) bonus still shows [Requires 3].
            game.Attune("TrophyBoar", "TrophyDeer");
            World.Rest(5);
            World.Advance(1f);
            Assert.Contains("(2/4 Active)", Tooltip("TrophyBoar"));
            Assert.Contains("• (2) +15% Sprint Stamina Efficiency when carry weight is below 50% <color=#80FF80>[ACTIVE]</color>", Tooltip("TrophyBoar"));
            Assert.Contains("[Requires 3]", Tooltip("TrophyBoar"));
            // A trophy in no set ends with the wildcard line in place of set lines; a non-trophy
            // item keeps the game's text.
            Assert.EndsWith("<color=#E0E0E0><i>Standalone Wildcard Rite</i></color>", Tooltip("TrophyAbomination"));
            Assert.Equal("$item_wood_description", Tooltip("Wood"));
        }

        [Fact]
        public void WithModifiedTooltipsOffTheTrophyTooltipIsTheGames()
        {
            // Config text switching modified tooltips off leaves only the game's description.
            using var game = new Game("[18 - UI & Feedback]\nDisplayModifiedTooltips = false\n");
            Assert.Equal("$item_trophy_boar_description", ItemDrop.ItemData.GetTooltip(World.Item("TrophyBoar"), 1, false, 0f, -1, false));
        }

        /// <summary>
        /// One "amount name" entry per requirement, with " (lost)" added when the resource is not
        /// recovered.
        /// </summary>
        private static string Recipe(string piece) => string.Join(", ", ZNetScene.instance.GetPrefab(piece).GetComponent<Piece>().m_resources
            .Select(r => $"{r.m_amount} {r.m_resItem.name}{(r.m_recover ? "" : " (lost)")}"));

        [Fact]
        public void TheSceneLoadingMakesBothItemStandsCostWoodAndLeatherScraps()
        {
            using var game = new Game();
            Assert.Equal("4 Wood, 1 LeatherScraps", Recipe("itemstand"));
            Assert.Equal("4 Wood, 1 LeatherScraps", Recipe("itemstandh"));
            Assert.Contains("[ItemStandRecipePatch] Updated itemstandh recipe to 4 Wood + 1 Leather Scraps.", game.Output);

            // Removing LeatherScraps and giving itemstand a different recipe, then running
            // ZNetScene.Awake again, makes the patch log a warning and leave that recipe as it
            // found it.
            ZNetScene.instance.m_prefabs.Remove(ZNetScene.instance.GetPrefab("LeatherScraps"));
            ZNetScene.instance.GetPrefab("itemstand").GetComponent<Piece>().m_resources = new[] { new Piece.Requirement { m_resItem = World.Item("FineWood").m_dropPrefab.GetComponent<ItemDrop>(), m_amount = 10 } };
            Traverse.Create(ZNetScene.instance).Method("Awake").GetValue();
            Assert.Contains("[Warning:RestedRites] [ItemStandRecipePatch] Could not find Wood or LeatherScraps prefabs", game.Output);
            Assert.Equal("10 FineWood", Recipe("itemstand"));
        }

        [Fact]
        public void WithEarlyItemStandsOffTheRecipesStayTheGames()
        {
            using var game = new Game("[1 - General]\nEarlyGameItemStands = false\n");
            // With the feature off, the stand keeps the game's recipe of 10 FineWood and 1
            // BronzeNails.
            Assert.Equal("10 FineWood, 1 BronzeNails", Recipe("itemstand"));
        }

        [Fact]
        public void ThePublicCallsAnswerForTheAttunedAndActiveRites()
        {
            using var game = new Game();
            // Attuned in the order Neck, Deer, Boar, so the list reads back newest first: Boar,
            // Deer, Neck.
            game.Attune("TrophyNeck", "TrophyDeer", "TrophyBoar");
            Assert.Equal(new[] { "TrophyBoar", "TrophyDeer", "TrophyNeck" }, AttunementManager.GetAttunedTrophies(game.Player));
            Assert.True(AttunementManager.IsAttuned(game.Player, "trophydeer"));
            Assert.False(AttunementManager.IsAttuned(game.Player, "TrophyLox"));
            // Deer, the second newest, counts as active when the last argument is 2 but not when
            // it is 1.
            Assert.True(AttunementManager.IsActive(game.Player, "TrophyDeer", 2));
            Assert.False(AttunementManager.IsActive(game.Player, "TrophyDeer", 1));

            // At comfort 5, two rites are active and Neck, third in the list, is stored until
            // comfort 8; Deer's line shows its slot 2 share of 30%.
            string tooltip = AttunementManager.FormatTooltip(game.Player, 5);
            Assert.Contains("Attuned Rites (2/2 Active • Comfort 5, 3/4 Stored):", tooltip);
            Assert.Contains("<color=#00FFFF>Stag's Stride</color> (Deer) <color=#FFD700>[Slot 2: 30%]</color>: <color=#80FF80>+18% Stamina Regeneration Rate</color>", tooltip);
            Assert.Contains("• Forager's Eye (Neck): Stored (Requires Comfort 8+)", tooltip);
            Assert.Contains("• <color=#00FFFF>Pioneers of the Wilds</color> (2/4 Pieces):", tooltip);

            Assert.Equal(59, RiteDatabase.GetAllRites().Count());
            Assert.Equal(17, SetDatabase.GetAllSets().Count());
            Assert.True(RiteDatabase.TryGetRite(TrophyId.Boar, out TrophyRite boar));
            // Registering a rite whose Id is already held replaces the old entry, so exactly one
            // Boar rite remains; the new rite's last name is also found by a lookup in lower case.
            RiteDatabase.Register(new TrophyRite(TrophyId.Boar, "TrophyBoarGold", "Feast", "Boar", "Meadows", 10f, "%", "+{0}{1} Food", null, "TrophyBoarSilver"));
            Assert.Equal("Feast", RiteDatabase.GetAllRites().Single(r => r.Id == TrophyId.Boar).DisplayName);
            Assert.True(RiteDatabase.TryGetRite("trophyboarsilver", out TrophyRite feast) && feast.DisplayName == "Feast");
            // RiteDatabase is reached through static calls, so the original Boar rite is put back
            // to leave the database as the other tests expect it.
            RiteDatabase.Register(boar);
        }

        [Fact]
        public void FeedbackSpawnsTheFirstEffectFoundAndTheTriggersShowTheirText()
        {
            using var game = new Game();
            // Names are tried in order and the first one found is spawned; when no name is found
            // the result is null.
            Assert.NotNull(FeedbackManager.SpawnEffect("vfx_missing", Vector3.zero, Quaternion.identity, "vfx_also_missing", "vfx_Frost"));
            Assert.Null(FeedbackManager.SpawnEffect("vfx_missing", Vector3.zero, Quaternion.identity));
            FeedbackManager.TriggerHeal(game.Player, 12f);
            FeedbackManager.TriggerShamanicWard(game.Player, "Poison");
            FeedbackManager.TriggerStaminaBurst(game.Player);
            // The triggers write in call order: the heal shows its amount, the ward plays two
            // effects and shows "WARDED:" with the given type, and the burst plays two effects.
            // Replace drops carriage returns so the text compares the same on any platform.
            Assert.Contains("[Effect] vfx_Frost(Clone)\n[DamageText Heal] 12\n[Effect] fx_StaffShield_Hit(Clone)\n[Effect] sfx_lore(Clone)\n"
                + "[DamageText Bonus] WARDED: Poison\n[Effect] vfx_StaminaUpgrade(Clone)\n[Effect] sfx_Potion_stamina_Start(Clone)", game.Output.Replace("\r", ""));

            Character wolf = game.Creature(new Vector3(1f, 0f, 0f));
            Character tamed = game.Creature(new Vector3(1f, 0f, 1f));
            tamed.m_tamed = true;
            // The frost fog chills the untamed creature one unit away but not the tamed one or the
            // player who cast it.
            FeedbackManager.TriggerGeirrhafaFrostFog(Vector3.zero, game.Player);
            Assert.True(wolf.GetSEMan().HaveStatusEffect("Frost".GetStableHashCode()));
            Assert.False(tamed.GetSEMan().HaveStatusEffect("Frost".GetStableHashCode()));
            Assert.False(game.Player.GetSEMan().HaveStatusEffect("Frost".GetStableHashCode()));
        }

        [Fact]
        public void WithSensoryFeedbackOffNoEffectIsSpawnedButBurstAndFogStillLand()
        {
            using var game = new Game("[18 - UI & Feedback]\nEnableSensoryFeedback = false\n");
            // With sensory feedback off, even an effect that exists is not spawned.
            Assert.Null(FeedbackManager.SpawnEffect("vfx_Frost", Vector3.zero, Quaternion.identity));
            game.Attune("TrophyBoar");

            // The fire burst and the frost fog still do their damage and chill.
            Character wolf = game.Creature(new Vector3(1f, 0f, 0f));
            wolf.m_maxHealth = wolf.m_health = 1000f;
            FeedbackManager.TriggerBrennaFireburst(Vector3.zero, 50f, game.Player);
            FeedbackManager.TriggerGeirrhafaFrostFog(Vector3.zero, game.Player);
            // The 50 point burst takes the creature from 1000 to 950 health; the 3 is the decimal
            // precision of the comparison.
            Assert.Equal(950f, wolf.GetHealth(), 3);
            Assert.True(wolf.GetSEMan().HaveStatusEffect("Frost".GetStableHashCode()));
            // Damage and chill still land, but no effect was spawned at any point in the test.
            Assert.DoesNotContain("[Effect]", game.Output);
        }
    }
}
