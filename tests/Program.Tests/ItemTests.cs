using System.Collections;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>Items, the reroll, passives and the pill quest in a single-player match, for the player and for the AI.</summary>
    public class ItemTests : MatchTest
    {
        /// <summary>
        /// The item offer with chosen items: the trays get them as SpawnItemChoices writes them (every AI option is aiItem,
        /// so the AI's own picks take two of it), and the player clicks its options in order.
        /// </summary>
        void Offer(ItemData aiItem, params ItemData[] playerItems)
        {
            OfferToAi(aiItem);
            Take(playerItems);
        }

        void OfferToAi(ItemData aiItem)
        {
            // Both trays must be full before any slot is overwritten, or SpawnItemChoices would
            // replace the chosen items.
            RunUntil(() => State == RoundManager.RoundStates.OfferItems && PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT && AiUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);
            for (int i = 0; i < Unit.ITEMOPTIONSLOTCOUNT; i++)
            {
                // Every AI slot holds the same item, so the AI's two picks are always two of
                // aiItem, whatever it prefers.
                AiUnit.SetItemOptionTraySlot(aiItem, i, Lives(aiItem));
            }
        }

        void Take(params ItemData[] playerItems)
        {
            RunUntil(() => PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);
            for (int i = 0; i < playerItems.Length; i++)
            {
                PlayerUnit.SetItemOptionTraySlot(playerItems[i], i, Lives(playerItems[i]));
            }
            // One frame lets the rewritten slots settle before they are clicked.
            Engine.RunFrames(1);
            for (int i = 0; i < playerItems.Length; i++)
            {
                Click("Unit0/ItemOption" + i);
            }
            // The offer ends only once the AI has taken its two items; the player takes one per
            // name passed.
            RunUntil(() => State == RoundManager.RoundStates.SetUp && AiUnit.ItemsInInventory.Count == 2, 60f);
        }

        /// <summary>
        /// Items without lives are given -1 lives.
        /// </summary>
        static int Lives(ItemData item) => item.hasLives ? item.maxLives : -1;

        /// <summary>The offer, the dispenser, and the player's first turn.</summary>
        void PlayerTurnWith(ItemData aiItem, params ItemData[] playerItems)
        {
            Offer(aiItem, playerItems);
            Dispense();
            WaitForTurn(player: true);
        }

        static Item Held(Unit unit, ItemData item) => unit.ItemsInInventory.FirstOrDefault(i => i.AssignedItemData == item);

        /// <summary>Clicks the player's inventory slot that holds the item.</summary>
        static void Use(ItemData item)
        {
            // Fails with a null reference when the player does not hold the item.
            Click("Unit0/InventorySlot" + Held(PlayerUnit, item).ItemIndex);
        }

        void WaitUntilSettled()
        {
            RunUntil(() => !Round.AnimationPlaying && PlayerUnit.CurrentlyUsingItem == null && AiUnit.CurrentlyUsingItem == null
                && !PlayerUnit.ToleranceIsUpdating && !PlayerUnit.HealthIsUpdating && !AiUnit.ToleranceIsUpdating && !AiUnit.HealthIsUpdating, 60f);
            // Two more frames let the item's removal and any follow-up state land before the
            // asserts.
            Engine.RunFrames(2);
        }

        // The player's items.

        [Fact]
        public void VaccineInvertsTheNextToleranceChangeAndIsSpent()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Vaccine, ItemData.Skip);

            Use(ItemData.Vaccine);
            WaitUntilSettled();
            Assert.True(PlayerUnit.HasVaccine);
            Assert.Null(Held(PlayerUnit, ItemData.Vaccine));

            // Tolerance starts at its maximum of 5, so the inverted loss leaves it at 5; without
            // the vaccine it would drop.
            Click(PillWhere(p => IsPlain(p) && p.ToleranceInfluence < 0));
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);

            Assert.Equal(5, PlayerUnit.CurrentTolerance);
            Assert.False(PlayerUnit.HasVaccine);
        }

        [Fact]
        public void HealVaccineTurnsTheNextHealthLossIntoAGain()
        {
            StartMatch("HealVaccineUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.HealVaccine, ItemData.Skip);

            Use(ItemData.HealVaccine);
            WaitUntilSettled();
            Assert.True(PlayerUnit.HasHealVaccine);

            Click(PillWhere(p => p.IsKillerPill));
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);

            Assert.Equal(4, PlayerUnit.CurrentHealth);
            Assert.False(PlayerUnit.HasHealVaccine);
            Assert.Null(Held(PlayerUnit, ItemData.HealVaccine));
        }

        [Fact]
        public void SkipEndsTheTurnWithoutAPill()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Skip, ItemData.Vaccine);

            Use(ItemData.Skip);
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);

            // All 5 pills are still there and none counts as taken: the skip swallowed nothing.
            Assert.Equal(5, PillManager.Instance.CurrentPills.Count);
            Assert.Equal(0, PlayerRunStats.PillsTaken);
            // The Skip leaves the inventory some frames after the turn passes, so it is checked
            // only later.
            Engine.RunFrames(120);
            Assert.Null(Held(PlayerUnit, ItemData.Skip));
        }

        [Fact]
        public void HammerDestroysTheClickedPillAndTheTurnGoesOn()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Hammer, ItemData.Skip);
            Pill pill = PillWhere(p => p.IsKillerPill);

            Use(ItemData.Hammer);
            Click(pill);
            WaitUntilSettled();

            // Unity's == reports a destroyed object as null, while Assert.Null checks the plain
            // reference and would fail.
            Assert.True(pill == null);
            Assert.Equal(4, PillManager.Instance.CurrentPills.Count);
            Assert.Null(Held(PlayerUnit, ItemData.Hammer));
            Assert.True(RoundManager.IsLocalParticipantsTurn);
            Assert.Equal(RoundManager.RoundStates.ChoosingPillOrUsingItem, State);
        }

        [Fact]
        public void DrugTestIdentifiesTheClickedPillToTheUser()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.DrugTest, ItemData.Skip);
            Pill killer = PillWhere(p => p.IsKillerPill);

            Use(ItemData.DrugTest);
            Click(killer);
            WaitUntilSettled();

            Assert.Contains(killer, PlayerUnit.KnownKillerPills);
            // The drug test also marks every other pill with the same data as safe for the user.
            Assert.All(PillManager.Instance.CurrentPills.Where(p => p.AssignedPillData == killer.AssignedPillData && p != killer), p => Assert.Contains(p, PlayerUnit.KnownSafePills));
            // Only the user learns; the AI's knowledge stays empty.
            Assert.Empty(AiUnit.KnownKillerPills);
            Assert.Equal(("This pill is:", "Deadly"), (killer.GetComponent<UIPopUp>().PrimaryString, killer.GetComponent<UIPopUp>().SecondaryString));
            Assert.Null(Held(PlayerUnit, ItemData.DrugTest));
            Assert.True(RoundManager.IsLocalParticipantsTurn);
        }

        [Fact]
        public void HammeringTheLastPillReturnsToTheItemOffer()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Hammer, ItemData.Skip);
            // Each loop the player and then the AI swallow one pill, so the 5 pills drop to 1
            // after two loops.
            for (int i = 0; i < 2; i++)
            {
                Click(PillWhere(p => !p.IsKillerPill));
                WaitForTurn(player: false);
                WaitForTurn(player: true);
            }
            Assert.Single(PillManager.Instance.CurrentPills);

            Use(ItemData.Hammer);
            Click(PillManager.Instance.CurrentPills[0]);
            RunUntil(() => State == RoundManager.RoundStates.OfferItems, 60f);

            Assert.Empty(PillManager.Instance.CurrentPills);
            Assert.Null(Held(PlayerUnit, ItemData.Hammer));
        }

        [Fact]
        public void ForceFeedMakesTheTargetSwallowTheClickedPill()
        {
            StartMatch("MouthClampUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.ForceFeed, ItemData.Skip);
            Pill killer = PillWhere(p => p.IsKillerPill);

            Use(ItemData.ForceFeed);
            // With only one opponent the target is set as soon as the item is used, before any
            // click.
            Assert.Same(AiUnit, PlayerUnit.CurrentUnitTarget);
            Click(killer);
            WaitUntilSettled();

            Assert.Equal((3, 4), (AiUnit.CurrentHealth, PlayerUnit.CurrentHealth));
            Assert.True(killer == null);
            Assert.Equal(4, PillManager.Instance.CurrentPills.Count);
            Assert.Null(Held(PlayerUnit, ItemData.ForceFeed));
            Assert.True(RoundManager.IsLocalParticipantsTurn);
        }

        [Fact]
        public void CentrifugeFlipsTheClickedPillAndTheUsersKnowledgeOfIt()
        {
            StartMatch("CentrifugeUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.DrugTest, ItemData.Centrifuge);
            Pill killer = PillWhere(p => p.IsKillerPill);
            Use(ItemData.DrugTest);
            Click(killer);
            WaitUntilSettled();

            Use(ItemData.Centrifuge);
            Click(killer);
            WaitUntilSettled();

            Assert.False(killer.IsKillerPill);
            Assert.Contains(killer, PlayerUnit.KnownSafePills);
            Assert.DoesNotContain(killer, PlayerUnit.KnownKillerPills);
            // Both the drug test and the centrifuge are spent, which leaves nothing.
            Assert.Empty(PlayerUnit.ItemsInInventory);
        }

        [Fact]
        public void AmplifierDoublesTheClickedPillsToleranceEffect()
        {
            StartMatch("AmplifierUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.DoublePillEffects, ItemData.Skip);
            Pill pill = PillWhere(p => IsPlain(p) && p.ToleranceInfluence < 0);

            Use(ItemData.DoublePillEffects);
            Click(pill);
            WaitUntilSettled();
            // The pill lowers tolerance by 1, so doubled it lowers it by 2: 5 - 2 = 3 once
            // swallowed.
            Assert.Equal(2 * pill.AssignedPillData.toleranceInfluence, pill.ToleranceInfluence);
            Assert.Null(Held(PlayerUnit, ItemData.DoublePillEffects));

            Click(pill);
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);
            Assert.Equal(3, PlayerUnit.CurrentTolerance);
        }

        [Fact]
        public void PliersCostTheTargetOneTolerance()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Pliers, ItemData.Skip);

            Use(ItemData.Pliers);
            WaitUntilSettled();

            // Only the target loses tolerance, 5 to 4; the user keeps 5.
            Assert.Equal((4, 5), (AiUnit.CurrentTolerance, PlayerUnit.CurrentTolerance));
            Assert.Null(Held(PlayerUnit, ItemData.Pliers));
            Assert.True(RoundManager.IsLocalParticipantsTurn);
        }

        [Fact]
        public void EyeSpiderCostsTheUserAHeartAndTheTargetAShield()
        {
            StartMatch("EyeSpiderUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.EyeSpider, ItemData.Skip);

            Use(ItemData.EyeSpider);
            WaitUntilSettled();

            Assert.Equal((3, 4), (PlayerUnit.CurrentHealth, PlayerUnit.MaxHealth));
            // The target's tolerance and its maximum both drop from 5 to 4.
            Assert.Equal((4, 4), (AiUnit.CurrentTolerance, AiUnit.MaxTolerance));
            Assert.Null(Held(PlayerUnit, ItemData.EyeSpider));
            Assert.True(PlayerUnit.HasChosenEyeSpider);
        }

        [Fact]
        public void ShockTherapyRefillsTolerance()
        {
            StartMatch("ShockTherapyUnlock");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.ShockTherapy, ItemData.Skip);
            // 5 - 3 = 2 before the refill brings it back to 5.
            PlayerUnit.InfluenceTolerance(-3);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);

            Use(ItemData.ShockTherapy);
            WaitUntilSettled();

            Assert.Equal(5, PlayerUnit.CurrentTolerance);
            Assert.Null(Held(PlayerUnit, ItemData.ShockTherapy));
        }

        [Fact]
        public void LobotomyRaisesMaxToleranceByOne()
        {
            StartMatch("LobotomyUnlock");
            PlayerTurnWith(ItemData.Skip, ItemData.Lobotomy, ItemData.Skip);

            Use(ItemData.Lobotomy);
            WaitUntilSettled();

            // The maximum rises from 5 to 6; current tolerance does not follow.
            Assert.Equal((5, 6), (PlayerUnit.CurrentTolerance, PlayerUnit.MaxTolerance));
            Assert.Null(Held(PlayerUnit, ItemData.Lobotomy));
        }

        [Fact]
        public void PrescribedPillSpawnsASafePillOfTheQuestsType()
        {
            StartMatch("PrescribedPillUnlock", "PillTracker");
            PlayerTurnWith(ItemData.Lobotomy, ItemData.PrescribedPill, ItemData.Skip);
            // The quest's last entry is the pill type the prescribed pill takes.
            PillData wanted = PlayerUnit.CurrentPillQuest.Last();

            Use(ItemData.PrescribedPill);
            WaitUntilSettled();

            // The prescribed pill is added to the 5 pills on the table and is the last in the
            // list.
            Assert.Equal(6, PillManager.Instance.CurrentPills.Count);
            Pill prescribed = PillManager.Instance.CurrentPills.Last();
            Assert.Same(wanted, prescribed.AssignedPillData);
            Assert.False(prescribed.IsKillerPill);
            Assert.Null(Held(PlayerUnit, ItemData.PrescribedPill));
        }

        [Fact]
        public void CopyCatGivesTwoCopiesOfAnotherUnitsItem()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Hammer, ItemData.CopyCat, ItemData.Skip);

            Use(ItemData.CopyCat);
            WaitUntilSettled();

            // Sorted by name, the two copied Hammers come before the Skip that was held already;
            // the AI keeps both of its own.
            Assert.Equal(new[] { ItemData.Hammer, ItemData.Hammer, ItemData.Skip }, PlayerUnit.ItemsInInventory.Select(i => i.AssignedItemData).OrderBy(d => d.name));
            Assert.Equal(2, AiUnit.ItemsInInventory.Count);
        }

        [Fact]
        public void SwapTradesTheSwapItemForTheTargetsItemWithTheirLives()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Hammer, ItemData.SwapItems, ItemData.Skip);
            int swapIndex = Held(PlayerUnit, ItemData.SwapItems).ItemIndex;

            Use(ItemData.SwapItems);
            Click("Unit1/InventorySlot0");
            WaitUntilSettled();

            Item received = PlayerUnit.ItemsInInventory.Single(i => i.ItemIndex == swapIndex);
            Assert.Equal((ItemData.Hammer, Lives(ItemData.Hammer)), (received.AssignedItemData, received.ItemLives));
            Item given = AiUnit.ItemsInInventory.Single(i => i.ItemIndex == 0);
            // The Swap item reaches the AI with 2 lives, and the AI keeps its second Hammer at
            // slot 1.
            Assert.Equal((ItemData.SwapItems, 2), (given.AssignedItemData, given.ItemLives));
            Assert.Equal(ItemData.Hammer, AiUnit.ItemsInInventory.Single(i => i.ItemIndex == 1).AssignedItemData);
        }

        [Fact]
        public void WithMoreThanOneOpponentATargetedItemWaitsForAClickOnAUnit()
        {
            // Three units give the player two opponents, so the target has to be clicked.
            StartMatchWith(3, NoPassives);
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Pliers, ItemData.Skip);
            Unit third = UnitManager.Instance.AllUnits[2];

            Use(ItemData.Pliers);
            Engine.RunSeconds(2f);
            Assert.True(PlayerUnit.IsChoosingEnemy);
            // Two seconds without a click leave the first opponent untouched.
            Assert.Equal(5, AiUnit.CurrentTolerance);

            Click("Unit2/CursorTarget");
            WaitUntilSettled();

            Assert.Same(third, PlayerUnit.CurrentUnitTarget);
            Assert.Equal((4, 5), (third.CurrentTolerance, AiUnit.CurrentTolerance));
        }

        // The reroll and passives.

        [Fact]
        public void RerollCostsOneToleranceAndOffersNewItems()
        {
            StartMatch("ItemTrayReroll");
            OfferToAi(ItemData.Lobotomy);
            Item first = PlayerUnit.ItemOptions[0];

            Click("Unit0/RerollButton");
            RunUntil(() => PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT && !PlayerUnit.ToleranceIsUpdating);

            // The old option was destroyed, so Unity's == reports it as null.
            Assert.True(first == null);
            // The reroll costs 1 tolerance: 5 to 4.
            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            Assert.Equal(RoundManager.RoundStates.OfferItems, State);
        }

        [Fact]
        public void RerollIsRefusedBelowTwoTolerance()
        {
            StartMatch("ItemTrayReroll");
            OfferToAi(ItemData.Lobotomy);
            // 5 - 4 = 1, below the 2 a reroll needs.
            PlayerUnit.InfluenceTolerance(-4);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);
            Item first = PlayerUnit.ItemOptions[0];

            Click("Unit0/RerollButton");
            Engine.RunSeconds(3f);

            // The option is still alive and the tolerance was not spent: the reroll was refused.
            Assert.True(first != null);
            Assert.Equal(1, PlayerUnit.CurrentTolerance);
        }

        /// <summary>The first roll of a seed of the game's Random that is (or is not) within the chance.</summary>
        static int SeedWhoseFirstRoll(bool within, float chance)
        {
            for (int seed = 1; ; seed++)
            {
                Random.InitState(seed);
                // Parses as (Random.value <= chance) == within. It never returns if no seed fits,
                // for example within false with a chance of 1.
                if (Random.value <= chance == within)
                {
                    return seed;
                }
            }
        }

        [Fact]
        public void HealOnRerollHealsWhenItsChanceComesUp()
        {
            StartMatchWith(2, new[] { "0=Heal_OnReroll" }, "ItemTrayReroll");
            OfferToAi(ItemData.Lobotomy);
            RunUntil(() => AiUnit.ItemsInInventory.Count == 2);
            PlayerUnit.UpdateHealth(-1);
            RunUntil(() => !PlayerUnit.HealthIsUpdating);

            // The seed makes the passive's roll miss: the reroll costs tolerance (5 to 4) and
            // gives no health.
            Random.InitState(SeedWhoseFirstRoll(within: false, PassiveData.Heal_OnReroll.chanceToTrigger));
            Click("Unit0/RerollButton");
            RunUntil(() => PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT && !PlayerUnit.ToleranceIsUpdating);
            Assert.Equal(3, PlayerUnit.CurrentHealth);

            // This seed makes the roll hit: health goes back from 3 to 4, and the second reroll
            // brings tolerance down to 3.
            Random.InitState(SeedWhoseFirstRoll(within: true, PassiveData.Heal_OnReroll.chanceToTrigger));
            Click("Unit0/RerollButton");
            RunUntil(() => PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT && !PlayerUnit.ToleranceIsUpdating && !PlayerUnit.HealthIsUpdating);
            Assert.Equal((4, 3), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));
        }

        [Fact]
        public void ASwallowPassiveRaisesTheChanceOfLaterOnesByFivePercent()
        {
            StartMatchWith(2, new[] { "0=IncreasePassiveChance_OnPillSwallow,GainTolerance_OnPillSwallow" });
            UnitPassives passives = PlayerUnit.AssignedUnitPassives;
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Skip, ItemData.Skip);

            // The swallow's rolls come after the character's random changes; with this seed the first passive's roll comes
            // up and the second's, above its raised chance of .3, does not: the tolerance lost is not given back.
            Random.InitState(5);
            Click(PillWhere(p => IsPlain(p) && p.ToleranceInfluence < 0));
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);

            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            // One raise of 5% from a base of 0.
            Assert.Equal(.05f, passives.BasePassiveChance);
        }

        [Fact]
        public void DoubleDamagePliersCostTwoTolerance()
        {
            StartMatchWith(2, new[] { "0=DoubleDMGPliers_OnItemUse" });
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Pliers, ItemData.Skip);

            Use(ItemData.Pliers);
            WaitUntilSettled();

            // Double damage doubles the pliers' cost: 5 - 2 = 3.
            Assert.Equal(3, AiUnit.CurrentTolerance);
        }

        [Fact]
        public void DestroySwapBreaksTheItemTheTargetWouldGet()
        {
            StartMatchWith(2, new[] { "0=DestroySwap_OnItemUse" });
            PlayerTurnWith(ItemData.Hammer, ItemData.SwapItems, ItemData.Skip);

            Use(ItemData.SwapItems);
            Click("Unit1/InventorySlot0");
            WaitUntilSettled();

            // The player receives the AI's Hammer, but the Swap item the AI would get is
            // destroyed, so the AI keeps only its other Hammer.
            Assert.Equal(new[] { ItemData.Hammer, ItemData.Skip }, PlayerUnit.ItemsInInventory.Select(i => i.AssignedItemData).OrderBy(d => d.name));
            Assert.Equal(new[] { ItemData.Hammer }, AiUnit.ItemsInInventory.Select(i => i.AssignedItemData));
        }

        [Fact]
        public void CompletingThePillQuestHealsCountsItAndSetsANewQuest()
        {
            StartMatch("PillTracker");
            ChooseItems();
            PlayerUnit.UpdateHealth(-1);
            RunUntil(() => !PlayerUnit.HealthIsUpdating);
            Dispense();
            // At most 200 rounds of up to one second each, so a quest that never completes ends
            // the loop instead of hanging the test.
            for (int i = 0; i < 200 && PlayerRunStats.PillQuestsCompleted == 0; i++)
            {
                if (State == RoundManager.RoundStates.OfferItems)
                {
                    ChooseItems();
                    Dispense();
                }
                if (RoundManager.IsLocalParticipantsTurn && State == RoundManager.RoundStates.ChoosingPillOrUsingItem && !Round.AnimationPlaying)
                {
                    PillData wanted = PlayerUnit.CurrentPillQuest.Last();
                    // The quest's pill first, but never one that empties tolerance (that would cost a heart).
                    Pill pill = PillManager.Instance.CurrentPills.Where(p => !p.IsKillerPill && !p.IsHealthPill)
                        .OrderBy(p => PlayerUnit.CurrentTolerance + p.ToleranceInfluence > 0 ? 0 : 1).ThenBy(p => p.AssignedPillData == wanted ? 0 : 1).FirstOrDefault()
                        ?? PillManager.Instance.CurrentPills.OrderBy(p => p.IsKillerPill).First();
                    Click(pill);
                }
                Engine.RunUntil(() => PlayerRunStats.PillQuestsCompleted > 0, 1f);
            }
            // The quest is judged once the pill's own effects are done; its heart comes after.
            int health = PlayerUnit.CurrentHealth;
            Assert.True(health < PlayerUnit.MaxHealth);
            RunUntil(() => !PlayerUnit.PillQuestIsUpdating && !PlayerUnit.HealthIsUpdating);

            Assert.Equal(1, PlayerRunStats.PillQuestsCompleted);
            Assert.Equal(health + 1, PlayerUnit.CurrentHealth);
            // A new quest of 3 pills replaces the completed one.
            Assert.Equal(3, PlayerUnit.CurrentPillQuest.Count);
        }

        // The AI's items.

        [Fact]
        public void TheAiUsesPliersOnThePlayerVaccineNotwithstanding()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Pliers, ItemData.Vaccine, ItemData.Skip);
            Use(ItemData.Vaccine);
            WaitUntilSettled();

            Use(ItemData.Skip);
            // The AI has used one of its two Pliers.
            RunUntil(() => AiUnit.ItemsInInventory.Count == 1, 60f);
            WaitForTurn(player: true);

            // Pliers are not affected by vaccines: tolerance drops 5 to 4 and the vaccine stays.
            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            Assert.True(PlayerUnit.HasVaccine);
        }

        [Fact]
        public void TheAiTestsItsUnknownPillWithADrugTest()
        {
            StartMatch();
            PlayerTurnWith(ItemData.DrugTest, ItemData.Skip, ItemData.Vaccine);

            Use(ItemData.Skip);
            RunUntil(() => AiUnit.KnownKillerPills.Count + AiUnit.KnownSafePills.Count > 0, 60f);
            WaitForTurn(player: true);

            // The AI has used one of its two drug tests, and the result stays with the AI.
            Assert.Single(AiUnit.ItemsInInventory);
            Assert.Empty(PlayerUnit.KnownKillerPills);
            Assert.Empty(PlayerUnit.KnownSafePills);
        }

        [Fact]
        public void TheAiHammersALastPillItKnowsIsAKillerAndItsTurnEnds()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Hammer, ItemData.Hammer, ItemData.Skip);
            Use(ItemData.Hammer);
            Click(PillWhere(p => IsPlain(p) && p.ToleranceInfluence < 0));
            WaitUntilSettled();
            Click(PillWhere(p => IsPlain(p) && p.ToleranceInfluence > 0));
            WaitForTurn(player: true);
            // The player hammered one pill and swallowed another, and the AI swallowed one,
            // leaving 2 of the 5.
            Assert.Equal(2, PillManager.Instance.CurrentPills.Count);
            // Held too: their states run after the hammer's, with no pill chosen.
            AiUnit.SetItemInventorySlot(ItemData.Vaccine, 2, Lives(ItemData.Vaccine));
            AiUnit.SetItemInventorySlot(ItemData.DoublePillEffects, 3, Lives(ItemData.DoublePillEffects));

            string printed = Printed(() =>
            {
                Click(PillWhere(p => !p.IsKillerPill));
                RunUntil(() => State == RoundManager.RoundStates.OfferItems, 90f);
                Engine.RunSeconds(2f);
            });

            // Of the AI's two Hammers one is spent on the known killer; the Vaccine and the
            // Amplifier stay unused.
            Assert.Equal(new[] { ItemData.DoublePillEffects, ItemData.Hammer, ItemData.Vaccine }, AiUnit.ItemsInInventory.Select(i => i.AssignedItemData).OrderBy(d => d.name));
            Assert.Equal(4, AiUnit.CurrentHealth);
            // An exception logged in the AI's later states would otherwise go unnoticed.
            Assert.DoesNotContain("Exception", printed);
        }

        [Fact]
        public void TheAiAmplifiesAPillThatRaisesItsLowTolerance()
        {
            StartMatch("AmplifierUnlock");
            PlayerTurnWith(ItemData.DoublePillEffects, ItemData.Skip, ItemData.Vaccine);
            AiUnit.InfluenceTolerance(-2);
            RunUntil(() => !AiUnit.ToleranceIsUpdating);

            Use(ItemData.Skip);
            // The AI is at 5 - 2 = 3 tolerance, and doubles a pill that raises tolerance by 1 to
            // 2.
            RunUntil(() => PillManager.Instance.CurrentPills.Any(p => p.ToleranceInfluence == 2), 60f);

            Assert.Single(AiUnit.ItemsInInventory);
            // The pill is only amplified, not swallowed, so all 5 remain.
            Assert.Equal(5, PillManager.Instance.CurrentPills.Count);
        }

        [Fact]
        public void TheAiSwapsItsSwapItemForThePlayersPliersAndUsesThem()
        {
            StartMatch();
            PlayerTurnWith(ItemData.SwapItems, ItemData.Pliers, ItemData.Skip);

            Use(ItemData.Skip);
            WaitForTurn(player: true);

            // The AI takes the player's Pliers at slot 0 and uses them on the player: 5 to 4.
            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            Item given = PlayerUnit.ItemsInInventory.Single(i => i.ItemIndex == 0);
            Assert.Equal((ItemData.SwapItems, 2), (given.AssignedItemData, given.ItemLives));
            // The AI still holds its second Swap item, since every AI pick was one.
            Assert.Equal(new[] { ItemData.SwapItems }, AiUnit.ItemsInInventory.Select(i => i.AssignedItemData));
        }

        // The rules the items rest on.

        [Fact]
        public void AVaccineIsSpentByAHealthChangeWithoutChangingIt()
        {
            StartMatch();
            PlayerUnit.SetVaccine();

            PlayerUnit.UpdateHealth(-1);
            RunUntil(() => !PlayerUnit.HealthIsUpdating);

            Assert.Equal(3, PlayerUnit.CurrentHealth);
            Assert.False(PlayerUnit.HasVaccine);
        }

        [Fact]
        public void AVaccineOutlastsAToleranceChangeThatVaccinesDoNotAffect()
        {
            StartMatch();
            PlayerUnit.SetVaccine();

            // The false argument makes the change one that vaccines do not affect.
            PlayerUnit.InfluenceTolerance(-1, false);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);

            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            Assert.True(PlayerUnit.HasVaccine);
        }

        [Fact]
        public void AHealVaccineIsSpentByAToleranceChangeWithoutInvertingIt()
        {
            StartMatch();
            PlayerUnit.SetHealVaccine();

            PlayerUnit.InfluenceTolerance(-1);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);

            // The loss of 1 goes through unchanged: 5 to 4.
            Assert.Equal(4, PlayerUnit.CurrentTolerance);
            Assert.False(PlayerUnit.HasHealVaccine);
        }

        [Fact]
        public void NeitherCopyCatNorSwapCanBeUsedOnItemsThatCannotBeCopiedOrSwapped()
        {
            StartMatch("EyeSpiderUnlock");
            PlayerTurnWith(ItemData.EyeSpider, ItemData.CopyCat, ItemData.SwapItems);

            // The AI holds only Eye Spiders, which can be neither copied nor swapped.
            Assert.False(Held(PlayerUnit, ItemData.CopyCat).ItemCanBeUsed);
            Assert.False(Held(PlayerUnit, ItemData.SwapItems).ItemCanBeUsed);
            Use(ItemData.CopyCat);
            Use(ItemData.SwapItems);
            Assert.Null(PlayerUnit.CurrentlyUsingItem);
            // The clicks start no item, and both items stay.
            Assert.Equal(2, PlayerUnit.ItemsInInventory.Count);
        }

        [Fact]
        public void AnItemWithoutAUseFeedbackDoesNotHoldTheRound()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Lobotomy, ItemData.Vaccine, ItemData.Skip);
            // Clears the private field by name, so renaming it breaks this test.
            Held(PlayerUnit, ItemData.Vaccine).Set("_useFeedback", null);

            Use(ItemData.Vaccine);
            Engine.RunSeconds(3f);

            Assert.False(Round.AnimationPlaying);
            Assert.Null(Held(PlayerUnit, ItemData.Vaccine));
        }

        [Fact]
        public void HammerStateChoosesAgainInsteadOfKeepingAKnownKiller()
        {
            StartMatch();
            PlayerTurnWith(ItemData.Hammer, ItemData.Skip, ItemData.Skip);
            Pill killer = PillWhere(p => p.IsKillerPill);
            AiUnit.AddKnownKillerPill(killer);
            AiUnit.EnemyAI.AssignChosenPill(killer);

            // The state runs by itself, outside the AI's normal turn.
            IEnumerator routine = Resources.Load<EnemyState>("EnemyStates/HammerState").RunStateRoutine(AiUnit.EnemyAI);
            AiUnit.EnemyAI.StartCoroutine(routine);
            Engine.RunSeconds(4f);

            Assert.NotNull(AiUnit.EnemyAI.ChosenPill);
            Assert.NotSame(killer, AiUnit.EnemyAI.ChosenPill);
            // All 5 pills remain: no pill was hammered.
            Assert.Equal(5, PillManager.Instance.CurrentPills.Count);
        }

        [Fact]
        public void AmplifierStateLeavesThePillListWholeWhenItLooksAtTheOtherPill()
        {
            StartMatch();
            PlayerTurnWith(ItemData.DoublePillEffects, ItemData.Skip, ItemData.Skip);
            // Leaves only the two pills that lower tolerance.
            foreach (Pill pill in PillManager.Instance.CurrentPills.Where(p => p.IsKillerPill || p.IsHealthPill || p.ToleranceInfluence > 0).ToList())
            {
                PillManager.Instance.DestroyPill(pill);
            }
            RunUntil(() => PillManager.Instance.CurrentPills.Count == 2);
            // The player's tolerance is brought down to 2.
            PlayerUnit.InfluenceTolerance(-3);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);
            AiUnit.AddKnownSafePill(PillManager.Instance.CurrentPills[0]);
            AiUnit.AddKnownSafePill(PillManager.Instance.CurrentPills[1]);
            AiUnit.EnemyAI.AssignChosenPill(PillManager.Instance.CurrentPills[0]);

            bool use = Resources.Load<EnemyState>("EnemyStates/DoublePillEffectsState").ShouldUseItem(AiUnit.EnemyAI);

            Assert.False(use);
            // Looking at the other pill must not remove anything from the manager's list.
            Assert.Equal(2, PillManager.Instance.CurrentPills.Count);
        }
    }
}
