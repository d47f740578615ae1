/*
 * Follows the deck from the opening deal onward: cards fly one by one into evenly spaced hand
 * slots, inspector flags draw, shuffle and return the discard, an empty draw pile is refilled from
 * the discard, and cards are drawn by sacrifice value from either pile. Each test loads the level
 * and runs about three seconds, so the opening deal is over before it acts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeckTests
{
    /// <summary>
    /// Takes the first child of each hand slot that has one, in slot order, and skips empty slots,
    /// so the count is the number of cards actually in the hand.
    /// </summary>
    private static List<CardDragAndDrop> Hand(DeckbuilderSystem deck)
    {
        return deck.handSlots.Cast<Transform>().Where(s => s.childCount > 0).Select(s => s.GetChild(0).GetComponent<CardDragAndDrop>()).ToList();
    }

    [Fact]
    public void OpeningDealFliesThreeCardsIntoEvenlySpacedSlotsOneAfterAnother()
    {
        Play.Level();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Play.Run(1.2f);
        // After 1.2 s only one card has landed, which shows the deal sends cards one after
        // another.
        Assert.Single(Hand(deck));

        Play.Run(2f);
        List<CardDragAndDrop> hand = Hand(deck);
        Assert.Equal(3, hand.Count);
        // Slot x positions are rounded to 3 places: three slots 1.6 apart, centred on 0.
        Assert.Equal(new[] { -1.6f, 0f, 1.6f }, deck.handSlots.Cast<Transform>().Select(s => (float)System.Math.Round(s.localPosition.x, 3)));
        Assert.All(hand, card => Assert.True(card.IsInteractable() && card.GetComponent<Collider2D>().enabled));
        // Five cards left to draw after three were dealt, with an empty discard, gives eight cards
        // across the hand and piles.
        Assert.Equal("5", deck.drawPileCountText.text);
        Assert.Equal("0", deck.discardPileCountText.text);
    }

    [Fact]
    public void InspectorTogglesDrawShuffleAndMoveTheDiscardBack()
    {
        Play.Level();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Play.Run(3f);

        // Setting the flag and running a second draws one card, so the hand goes from 3 to 4 and
        // the pile from 5 to 4.
        deck.drawCard = true;
        Play.Run(1f);
        Assert.Equal(4, Hand(deck).Count);
        Assert.Equal("4", deck.drawPileCountText.text);

        deck.shuffle = true;
        Play.Run(0.1f);
        // Four cards are left in the draw pile at this point, hence the count in the message.
        Assert.Contains("Shuffled 4 cards", Play.Log.ToString());

        deck.DiscardCard(Hand(deck)[0]);
        Play.Run(1f);
        Assert.Equal(1, deck.discardPile.childCount);
        deck.moveAllCardsFromDiscardToDraw = true;
        Play.Run(0.1f);
        Assert.Equal(0, deck.discardPile.childCount);
        // The one discarded card joins the 4 in the draw pile, giving 5.
        Assert.Equal("5", deck.drawPileCountText.text);
    }

    [Fact]
    public void DrawCardRefillsAnEmptyDrawPileFromTheDiscardAndDrawsNothingWhenBothAreEmpty()
    {
        Play.Level();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Play.Run(3f);
        // ToList copies the children first, because reparenting them while walking the Transform
        // would change the collection being walked.
        foreach (Transform card in deck.drawPile.Cast<Transform>().ToList())
        {
            card.SetParent(deck.discardPile);
        }

        deck.DrawCard();
        Play.Run(1f);
        Assert.Equal(4, Hand(deck).Count);
        Assert.Equal(0, deck.discardPile.childCount);
        // With the draw pile empty, DrawCard moves all 5 discarded cards back and draws one,
        // leaving 4 in the pile.
        Assert.Equal(4, deck.drawPile.childCount);

        // Moving the cards under an unrelated object leaves both piles empty, so the next DrawCard
        // has nothing to draw and the hand stays at 4.
        GameObject elsewhere = new GameObject("Elsewhere");
        foreach (Transform card in deck.drawPile.Cast<Transform>().ToList())
        {
            card.SetParent(elsewhere.transform);
        }
        deck.DrawCard();
        Play.Run(1f);
        Assert.Equal(4, Hand(deck).Count);
        Assert.Contains("No cards to draw!", Play.Log.ToString());
    }

    [Fact]
    public void DrawCardsWithValuesTakesCardsFromBothPiles()
    {
        Play.Level();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Play.Run(3f);
        // The draw pile holds values 1, 2, 3, 1, 2; the only 3 goes to the discard.
        Transform three = deck.drawPile.Cast<Transform>().First(c => c.GetComponent<SacrificeTarget>().sacrificeValue == 3);
        three.SetParent(deck.discardPile);

        // The only 3 is now in the discard, so drawing it shows that both piles are searched.
        deck.DrawCardsWithValues(new List<int> { 3, 1 });
        Play.Run(2.5f);
        List<int> values = Hand(deck).Select(c => c.GetComponent<SacrificeTarget>().sacrificeValue).ToList();
        Assert.Equal(5, values.Count);
        Assert.Contains(three.GetComponent<CardDragAndDrop>(), Hand(deck));
        // Three opening cards plus the drawn 3 and 1 make five, compared here after sorting.
        Assert.Equal(new[] { 1, 1, 2, 3, 3 }, values.OrderBy(v => v));

        // One 2 stays in the draw pile and the other goes to the discard.
        deck.drawPile.Cast<Transform>().First(c => c.GetComponent<SacrificeTarget>().sacrificeValue == 2).SetParent(deck.discardPile);
        // One 2 waits in each pile, and a hand of 7 shows that both were found.
        deck.DrawCardsWithValues(new List<int> { 2, 2 });
        Play.Run(2.5f);
        Assert.Equal(7, Hand(deck).Count);
    }
}
