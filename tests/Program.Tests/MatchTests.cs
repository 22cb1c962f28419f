using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>A single-player match in MainScene: the player (Unit0) against one AI (Unit1), by clicks and frames.</summary>
    public class MatchTests : MatchTest
    {
        [Fact]
        public void MatchSetUpSeatsThePlayerAndOneAiAtFullHealthAndTolerance()
        {
            StartMatch();

            Assert.Equal(2, Round.ParticipantsInGame.Count);
            Assert.Same(Player.LocalPlayer, Round.ParticipantsInGame[0]);
            Assert.True(Round.ParticipantsInGame[1].IsAI);
            Assert.Same(PlayerUnit, Round.ParticipantsInGame[0].AssociatedUnit);
            Assert.Same(AiUnit, Round.ParticipantsInGame[1].AssociatedUnit);
            foreach (Unit unit in new[] { PlayerUnit, AiUnit })
            {
                // Health starts at 4 of 4 and tolerance at 5 of 5.
                Assert.Equal((4, 4, 5, 5), (unit.CurrentHealth, unit.MaxHealth, unit.CurrentTolerance, unit.MaxTolerance));
            }
            Assert.Equal(RoundManager.RoundStates.OfferItems, State);
        }

        [Fact]
        public void EnemyUnlocksGiveTheAiOneMoreHeartAndShield()
        {
            StartMatch("EnemyHealthUnlock", "EnemyResistanceUnlock");

            // The unlocks change only the AI: health 4 becomes 5 and tolerance 5 becomes 6.
            Assert.Equal((5, 6), (AiUnit.CurrentHealth, AiUnit.CurrentTolerance));
            Assert.Equal((4, 5), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));
        }

        [Fact]
        public void CoinTossDecidesWhoStartsByTheFaceItLandsOn()
        {
            StartMatch("Coin");
            RunUntil(() => Object.FindAnyObjectByType<Coin>() != null);
            Coin coin = Object.FindAnyObjectByType<Coin>();
            Assert.Equal(RoundManager.RoundStates.CoinToss, State);

            Click("Coin(Clone)");
            RunUntil(() => Round.CurrentPlayerIndex != -1);

            // If the coin's up side faces up, participant 1 starts; otherwise participant 0 does.
            Assert.Equal(Vector3.Dot(coin.transform.up, Vector3.up) > 0f ? 1 : 0, Round.CurrentPlayerIndex);
            RunUntil(() => State == RoundManager.RoundStates.OfferItems);
            Engine.RunFrames(2);
            // Unity's == reports a destroyed object as null, which Assert.Null would not.
            Assert.True(coin == null);
        }

        [Fact]
        public void ItemOfferPutsTwoClickedItemsInTheInventoryAndTheAiPicksItsOwn()
        {
            StartMatch();
            RunUntil(() => State == RoundManager.RoundStates.OfferItems && PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);
            // Recorded so the item in option 0 can be checked again in inventory slot 0.
            ItemData first = PlayerUnit.ItemOptions.First(i => i.ItemIndex == 0).AssignedItemData;

            Assert.All(PlayerUnit.ItemOptions, i => Assert.Contains(i.AssignedItemData, ItemManager.Instance.AvailableItems));
            Click("Unit0/ItemOption0");
            Click("Unit0/ItemOption1");
            RunUntil(() => State == RoundManager.RoundStates.SetUp);

            Assert.Equal(2, PlayerUnit.ItemsInInventory.Count);
            Assert.Same(first, PlayerUnit.ItemsInInventory.First(i => i.ItemIndex == 0).AssignedItemData);
            Assert.Equal(2, AiUnit.ItemsInInventory.Count);
            // Choosing items does not advance the round counter.
            Assert.Equal(0, Round.CurrentRound);
        }

        [Fact]
        public void DispenserGivesTheRoundsPillsAndTheFirstTurnToThePlayer()
        {
            StartMatch();
            ChooseItems();

            Dispense();

            // Without PillsRandomized the first bucket: round 0 is three blue (one deadly) and two green (one healing).
            Assert.Equal(5, PillManager.Instance.CurrentPills.Count);
            Assert.Equal(1, PillManager.Instance.CurrentPills.Count(p => p.IsKillerPill));
            Assert.Equal(1, PillManager.Instance.CurrentPills.Count(p => p.IsHealthPill));
            Assert.Equal(3, PillManager.Instance.CurrentPills.Count(p => p.AssignedPillData == PillData.BluePillDeadly));
            Assert.True(RoundManager.IsLocalParticipantsTurn);
        }

        [Fact]
        public void SwallowingAPlainPillChangesToleranceCountsItAndPassesTheTurnToTheAi()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            Pill pill = PillWhere(IsPlain);

            Click(pill);
            RunUntil(() => RoundManager.ActiveParticipant.IsAI);

            // Tolerance starts at 5 and moves by the pill's influence, which may be negative.
            Assert.Equal(5 + pill.AssignedPillData.toleranceInfluence, PlayerUnit.CurrentTolerance);
            Assert.Equal(1, PlayerRunStats.PillsTaken);
            Assert.Equal(1, GameSaveDataController.GetMainData().TotalPillsEaten);
            // One of the 5 pills has been swallowed, leaving 4.
            Assert.Equal(4, PillManager.Instance.CurrentPills.Count);
        }

        [Fact]
        public void TheAiSwallowsAPillOnItsTurnUnderTheNoControlCursorAndTheTurnComesBack()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            for (int i = 0; i < Unit.INVENTORYSLOTCOUNT; i++)
            {
                // With an empty inventory, the AI's only move is to swallow a pill.
                AiUnit.SetItemInventorySlot(null, i, 0);
            }
            Click(PillWhere(IsPlain));
            WaitForTurn(player: false);
            // Clearing the pointer stops a hover cursor from hiding the turn's cursor.
            Engine.PointerTarget = null;
            Engine.RunFrames(2);
            Assert.Equal("NoControlCursor", Engine.CursorTexture.name);

            WaitForTurn(player: true);

            // Each side took one pill, so 5 becomes 3. PillsTaken counts only the player's pill.
            Assert.Equal(3, PillManager.Instance.CurrentPills.Count);
            Assert.Equal(1, PlayerRunStats.PillsTaken);
            Assert.Equal(0, Round.CurrentPlayerIndex);
            Engine.RunFrames(2);
            Assert.Equal("PointCursor", Engine.CursorTexture.name);
        }

        [Fact]
        public void TheKillerCostsAHeartAndMakesTheRestOfItsKindKnownSafe()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            Pill killer = PillWhere(p => p.IsKillerPill);

            Click(killer);
            RunUntil(() => RoundManager.ActiveParticipant.IsAI, 60f);

            // The killer takes one heart: 4 becomes 3.
            Assert.Equal(3, PlayerUnit.CurrentHealth);
            Pill[] sameKind = PillManager.Instance.CurrentPills.Where(p => p.AssignedPillData == killer.AssignedPillData).ToArray();
            // Round 0 had three deadly blue pills; one was swallowed, leaving 2.
            Assert.Equal(2, sameKind.Length);
            Assert.All(sameKind, p => Assert.Contains(p, AiUnit.KnownSafePills));
        }

        [Fact]
        public void ClicksTheRoundDoesNotAllowAreRefused()
        {
            StartMatch();
            ChooseItems();
            // An item click before the dispenser has run is refused.
            Click("Unit0/InventorySlot0");
            Assert.Null(PlayerUnit.CurrentlyUsingItem);
            Dispense();
            Click(PillWhere(IsPlain));
            WaitForTurn(player: false);
            int tolerance = PlayerUnit.CurrentTolerance;

            // Clicked during the AI's turn: the pill must not be taken, and health and tolerance
            // must not change.
            Click(PillWhere(p => p.IsKillerPill));
            Engine.RunSeconds(1f);

            Assert.Equal(1, PlayerRunStats.PillsTaken);
            Assert.Equal(1, GameSaveDataController.GetMainData().TotalPillsEaten);
            Assert.Equal((4, tolerance), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));
        }

        [Fact]
        public void AnEmptyDispenserGoesBackToTheItemOfferAndTheNextRoundUsesTheBucketsNextEntry()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            // Capped at 120 seconds. Plain pills are preferred to keep the player alive, with any
            // pill as a fallback.
            for (int i = 0; i < 120 && State != RoundManager.RoundStates.OfferItems; i++)
            {
                if (RoundManager.IsLocalParticipantsTurn && !Round.AnimationPlaying)
                {
                    Click(PillManager.Instance.CurrentPills.FirstOrDefault(p => !p.IsKillerPill) ?? PillManager.Instance.CurrentPills[0]);
                }
                Engine.RunSeconds(1f);
            }
            Assert.Equal(RoundManager.RoundStates.OfferItems, State);

            ChooseItems();
            Dispense();

            Assert.Equal(1, Round.CurrentRound);
            Assert.Equal(1, PlayerRunStats.RoundsSurvived);
            // Round 1 of the first bucket: blue (3, one deadly), red (2) and green (2, one healing).
            Assert.Equal(7, PillManager.Instance.CurrentPills.Count);
            Assert.Equal(2, PillManager.Instance.CurrentPills.Count(p => p.AssignedPillData == PillData.RedPill));
        }

        [Fact]
        public void LosingLoadsTheLoseSceneAndSavesNoWin()
        {
            StartMatch();
            RunUntil(() => State == RoundManager.RoundStates.OfferItems);

            // Drops health to 0.
            PlayerUnit.UpdateHealth(-PlayerUnit.CurrentHealth);
            RunUntil(() => ActiveScene == SceneNames.LoseScene);

            Assert.Equal(0, (int)SavedJson()["TotalGamesWon"]);
        }

        // The rules the match rests on.

        [Fact]
        public void ToleranceClampsAtItsMaximumAndReachingZeroCostsAHeartAndRefillsIt()
        {
            StartMatch();

            // 5 + 3 is clamped to the maximum of 5.
            PlayerUnit.InfluenceTolerance(3);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);
            Assert.Equal(5, PlayerUnit.CurrentTolerance);

            // 5 − 7 goes below zero, which costs a heart (4 becomes 3) and refills tolerance to 5.
            PlayerUnit.InfluenceTolerance(-7);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);
            Assert.Equal((3, 5), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));
        }

        [Fact]
        public void HealthClampsAtItsMaximumAndLosingAHeartRefillsTolerance()
        {
            StartMatch();
            // Tolerance falls from 5 to 3, so the refill below can be seen.
            PlayerUnit.InfluenceTolerance(-2);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);

            // Health is already at its maximum of 4, so it stays at 4 and tolerance stays at 3.
            PlayerUnit.UpdateHealth(1);
            RunUntil(() => !PlayerUnit.HealthIsUpdating);
            Assert.Equal((4, 3), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));

            // Losing a heart takes health from 4 to 3 and refills tolerance to 5.
            PlayerUnit.UpdateHealth(-1);
            RunUntil(() => !PlayerUnit.HealthIsUpdating);
            Assert.Equal((3, 5), (PlayerUnit.CurrentHealth, PlayerUnit.CurrentTolerance));
            Assert.True(PlayerUnit.IsAlive);
        }

        [Fact]
        public void OnlyThePlayersOwnToleranceLossesCountInTheRunStats()
        {
            StartMatch();

            AiUnit.InfluenceTolerance(-2);
            RunUntil(() => !AiUnit.ToleranceIsUpdating);
            PlayerUnit.InfluenceTolerance(-1);
            RunUntil(() => !PlayerUnit.ToleranceIsUpdating);

            // The AI's loss of 2 is not counted; only the player's 1 is.
            Assert.Equal(1, PlayerRunStats.ToleranceLost);
        }

        [Fact]
        public void TheTurnSkipsADeadParticipant()
        {
            StartMatchWith(3, NoPassives);
            Assert.Equal(3, Round.ParticipantsInGame.Count);

            // Participant 1 is dead, so after participant 0 the turn must land on 2.
            UnitManager.Instance.AllUnits[1].SetIsDead(true);
            Round.SetCoinTossResult(0);
            Round.StartNextTurnAsHost();
            RunUntil(() => State == RoundManager.RoundStates.ChoosingPillOrUsingItem);

            Assert.Equal(2, Round.CurrentPlayerIndex);
        }

        [Fact]
        public void WithoutUnlocksTheOfferHoldsOnlyUngatedItems()
        {
            StartMatch();
            RunUntil(() => State == RoundManager.RoundStates.OfferItems && PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);

            // The offer is rerolled ten times to sample it.
            for (int i = 0; i < 10; i++)
            {
                Assert.All(PlayerUnit.ItemOptions, o => Assert.Empty(o.AssignedItemData.requiredUnlockDatas));
                PlayerUnit.SpawnItemChoices();
                Engine.RunFrames(2);
            }
        }

        [Fact]
        public void ActiveItemUnlocksLetTheirItemsBeOffered()
        {
            StartMatch("CentrifugeUnlock", "AmplifierUnlock", "HealVaccineUnlock", "ShockTherapyUnlock", "LobotomyUnlock", "MouthClampUnlock", "EyeSpiderUnlock");
            RunUntil(() => State == RoundManager.RoundStates.OfferItems && PlayerUnit.ItemOptions.Count == Unit.ITEMOPTIONSLOTCOUNT);

            bool gatedOffered = false;
            // Up to 20 rerolls, stopping at the first gated item.
            for (int i = 0; i < 20 && !gatedOffered; i++)
            {
                gatedOffered = PlayerUnit.ItemOptions.Any(o => o.AssignedItemData.requiredUnlockDatas.Count > 0);
                PlayerUnit.SpawnItemChoices();
                Engine.RunFrames(2);
            }

            Assert.True(gatedOffered);
        }

        [Fact]
        public void AnItemThatCannotBeUsedShowsTheCantUseCursor()
        {
            StartMatch();
            ChooseItems();
            Dispense();
            for (int i = 0; i < Unit.INVENTORYSLOTCOUNT; i++)
            {
                // Only CopyCat stays in the player's inventory, and the AI's inventory is emptied.
                PlayerUnit.SetItemInventorySlot(i == 0 ? ItemData.CopyCat : null, i, -1);
                AiUnit.SetItemInventorySlot(null, i, 0);
            }
            Engine.RunFrames(2);

            // Single also checks that exactly one item is left.
            Engine.PointerTarget = PlayerUnit.ItemsInInventory.Single().gameObject;
            Engine.RunFrames(2);

            Assert.Equal("HoverCantUseCursor", Engine.CursorTexture.name);
        }
    }
}
