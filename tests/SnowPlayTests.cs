/*
 * SnowPlay keeps a snow depth for each of its Columns and a list of rolled pieces in Items. The
 * tests check that Take and Deposit keep the total, that Replenish raises the depth to a level,
 * and that TryRollNext turns snow into pieces placed apart until there are 16 or too little snow
 * is left. Stack and Drop merge pieces under size rules and ask an outfit callback for a hero.
 */
using System;
using System.Linq;
using Xunit;

namespace SyvaVel.Tests
{
    public sealed class SnowPlayTests
    {
        /// <summary>
        /// Sums Depth over every column; the tests compare it before and after each step to check
        /// that snow is kept.
        /// </summary>
        private static double Total(SnowPlay game)
        {
            return Enumerable.Range(0, SnowPlay.Columns).Sum(c => game.Depth(c));
        }

        [Fact]
        public void TakeAndDepositKeepTheSnowTotal()
        {
            var game = new SnowPlay();
            double before = Total(game);
            // Taking 30 near the middle gives back all 30 here; putting it back at column 0
            // restores the same total, even though the snow is now in a different place.
            double got = game.Take(.5, 30);
            Assert.Equal(30, got, 9);
            Assert.Equal(before - 30, Total(game), 9);
            game.Deposit(0, got);
            Assert.Equal(before, Total(game), 9);
            Assert.True(Enumerable.Range(0, SnowPlay.Columns).All(c => game.Depth(c) >= 0));
            // At most five columns are drained, so a large request returns less than asked.
            Assert.True(game.Take(.5, 1000) < 1000);
        }

        [Fact]
        public void ReplenishAddsOnlyTheRiseAndALowerSupplyStartsOver()
        {
            var game = new SnowPlay();
            // A new game starts at 12 × 1.14 in column 0. Replenish(12) leaves it unchanged, and
            // Replenish(20) raises it to 20 × 1.14. After a Take, the depth is 20 × 1.14 − 5 =
            // 17.8, and the lower Replenish(6) sets it to 6 × 1.14 instead of adding.
            Assert.Equal(12 * 1.14, game.Depth(0), 9);
            game.Replenish(12);
            Assert.Equal(12 * 1.14, game.Depth(0), 9);
            game.Replenish(20);
            Assert.Equal(20 * 1.14, game.Depth(0), 9);
            game.Take(0, 5);
            game.Replenish(6);
            Assert.Equal(6 * 1.14, game.Depth(0), 9);
        }

        [Fact]
        public void TryRollNextRollsApartUntilSixteenOrNoSnow()
        {
            var game = new SnowPlay();
            game.Replenish(200);
            double before = Total(game);
            Assert.True(game.TryRollNext());
            // Each successful roll removes exactly 15 from the total.
            Assert.Equal(before - 15, Total(game), 9);
            while (game.TryRollNext()) { }
            Assert.Equal(16, game.Items.Count);
            var xs = game.Items.Select(p => p.X).OrderBy(x => x).ToArray();
            // Sorted, neighbouring pieces are at least .055 apart, with 1e-9 allowed for rounding.
            for (int i = 1; i < xs.Length; i++) Assert.True(xs[i] - xs[i - 1] >= .055 - 1e-9);

            var thin = new SnowPlay();
            thin.Replenish(1);
            double thinTotal = Total(thin);
            // After Replenish(1) there is too little snow: the roll fails and takes nothing.
            Assert.False(thin.TryRollNext());
            Assert.Empty(thin.Items);
            Assert.Equal(thinTotal, Total(thin), 9);
        }

        [Fact]
        public void StackFollowsItsRules()
        {
            var game = new SnowPlay();
            game.Roll(.2); game.Roll(.4); game.Roll(.6);
            SnowPlay.Piece a = game.Items[0], b = game.Items[1], c = game.Items[2];
            int asked = 0;
            // asked counts how often the outfit is asked for, to show that it is asked only when
            // needed.
            Func<string> outfit = () => { asked++; return "hero-red"; };

            // A piece cannot stack on itself, and a null outfit fails the stack and leaves every
            // piece as it was.
            Assert.False(game.Stack(a, a, outfit));
            Assert.False(game.Stack(a, b, () => null));
            Assert.Equal(3, game.Items.Count);
            Assert.Equal(1, b.Size);

            Assert.True(game.Stack(a, b, outfit));
            Assert.Equal(2, b.Size);
            Assert.Equal("hero-red", b.Hero);
            Assert.DoesNotContain(a, game.Items);
            // b, now size 2, cannot go onto c, which is size 1.
            Assert.False(game.Stack(b, c, outfit));

            Assert.True(game.Stack(c, b, () => "hero-blue"));
            Assert.Equal(3, b.Size);
            Assert.Equal("hero-red", b.Hero);
            // b already has a hero, so stacking c onto it keeps hero-red and never calls outfit
            // again.
            Assert.Equal(1, asked);
            game.Roll(.8);
            // Items[1] is the new size-1 piece, and it is refused on b at size 3.
            Assert.False(game.Stack(game.Items[1], b, outfit));
        }

        [Fact]
        public void DropStacksOnAPieceOrSetsItDownBeside()
        {
            var game = new SnowPlay();
            game.Roll(.3); game.Roll(.5); game.Roll(.95);
            SnowPlay.Piece a = game.Items[0], b = game.Items[1], edge = game.Items[2];

            // A failed stack on an occupied spot sets the piece beside it, to the left near the edge.
            Assert.False(game.Drop(a, b.X, () => null));
            // Dropped on b at .5, a lands at .565; on the piece at .95 it lands at .885; dropped
            // at 2 it lands at .965. No piece is lost.
            Assert.Equal(.565, a.X, 9);
            Assert.False(game.Drop(a, edge.X, () => null));
            Assert.Equal(.885, a.X, 9);
            Assert.False(game.Drop(a, 2, () => null));
            Assert.Equal(.965, a.X, 9);
            Assert.Equal(3, game.Items.Count);

            // With an outfit, the same drop on b stacks instead and removes a.
            Assert.True(game.Drop(a, b.X, () => "hero-green"));
            Assert.Equal(2, b.Size);
            Assert.DoesNotContain(a, game.Items);
        }
    }
}
