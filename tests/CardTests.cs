/*
 * Plays cards with the mouse and checks what follows: a card dragged onto a unit selects that unit
 * and assigns its action, a card dropped on empty ground returns to its slot, a hovered card lifts
 * and is highlighted, and a card dropped on the altar adds its sacrifice value, with a cooldown
 * between sacrifices. Each test starts from Play.DealtWithCastleStill and advances time with
 * Play.Run, so each assertion depends on how long the steps before it ran.
 */
using UnityEngine;
using Xunit;

public class CardTests
{
    [Fact]
    public void CardDraggedOntoAUnitGivesItTheActionAndFliesToTheDiscard()
    {
        Play.DealtWithCastleStill();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        GameObject card = deck.handSlots.GetChild(0).GetChild(0).gameObject;
        Vector3 soldier = Play.Named("Soldier1").transform.position;

        Play.Mouse(card.transform.position);
        Play.Run(0.1f);
        Input.SetButton(0, true);
        Play.Run(0.1f);
        Play.Mouse(soldier);
        Play.Run(0.1f);
        // The check comes after moving onto the soldier and before releasing the button, so it
        // sees how the card looks while it is still held over a target.
        Assert.Equal(0.5f, card.GetComponent<SpriteRenderer>().color.a);
        Input.SetButton(0, false);
        // The full second after release lets the card fly to the discard before its parent and
        // active state are checked.
        Play.Run(1f);

        Assert.Same(Play.Named("Soldier1").GetComponent<UnitController>(), UnitController.CurrentlySelectedUnit);
        Assert.Contains("[Unit] Soldier1 assigned action: Move", Play.Log.ToString());
        Assert.Same(deck.discardPile, card.transform.parent);
        Assert.False(card.activeSelf);
        // The hand held three slots, as the next test shows, so 2 means the played card's slot was
        // removed, not just emptied.
        Assert.Equal(2, deck.handSlots.childCount);
    }

    [Fact]
    public void CardDroppedOnNothingGoesBackToItsSlot()
    {
        Play.DealtWithCastleStill();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Transform card = deck.handSlots.GetChild(1).GetChild(0);

        // (3, -1.5) is the point these tests use for empty ground with no target under it.
        Play.Drag(card.position, new Vector3(3f, -1.5f, 0f));
        Assert.Same(deck.handSlots.GetChild(1), card.parent);
        // 0.35 allows the card to end near its slot's origin after snapping back, not exactly on
        // it.
        Assert.True(card.localPosition.magnitude < 0.35f);
        Assert.Equal(3, deck.handSlots.childCount);

        // Without snap-back the card stays where it was dropped.
        card.GetComponent<CardDragAndDrop>().snapBackIfNoTarget = false;
        Play.Drag(card.position, new Vector3(3f, -1.5f, 0f));
        // The extra second lets any movement finish, and 0.7 is the allowed distance from the drop
        // point.
        Play.Run(1f);
        Assert.True(Vector2.Distance(card.position, new Vector2(3f, -1.5f)) < 0.7f);
    }

    [Fact]
    public void HoveredCardLiftsShowsItsOutlineSortsOnTopAndSounds()
    {
        Play.DealtWithCastleStill();
        Transform card = Play.Find<DeckbuilderSystem>().handSlots.GetChild(2).GetChild(0);
        CardHoverEffect hover = card.GetComponent<CardHoverEffect>();

        Play.Mouse(card.position);
        Play.Run(0.05f);
        // The sound is checked after only 0.05 s, long before the lift is done, so it has to start
        // as soon as the pointer arrives.
        Assert.Equal(1, Play.Playing(SoundEvent.Cardhover));
        Play.Run(1f);
        Assert.Equal(hover.hoverHeight, card.localPosition.y, 2);
        Assert.True(hover.outlineObject.gameObject.activeSelf);
        Assert.Equal(hover.hoverSortingBoost, card.GetComponent<SpriteRenderer>().sortingOrder);

        Play.Mouse(new Vector3(3f, -1.5f, 0f));
        Play.Run(1f);
        // Moving the pointer to empty ground reverses the lift and hides the outline within a
        // second.
        Assert.Equal(0f, card.localPosition.y, 2);
        Assert.False(hover.outlineObject.gameObject.activeSelf);
    }

    [Fact]
    public void CardDroppedOnTheAltarGivesItsValueAndGoesStraightToTheDiscard()
    {
        Play.DealtWithCastleStill();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Transform card = deck.handSlots.GetChild(1).GetChild(0);
        Vector3 altar = Play.Named("Altar").transform.position;

        Play.Drag(card.position, altar);
        // Points must equal this one card's value, so the level starts with no sacrifice points.
        Assert.Equal(card.GetComponent<SacrificeTarget>().sacrificeValue, Play.Points());
        Assert.Same(deck.discardPile, card.parent);
        Assert.False(card.gameObject.activeSelf);
    }

    [Fact]
    public void SecondCardSacrificeWithinTheCooldownGivesNothing()
    {
        Play.DealtWithCastleStill();
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Vector3 altar = Play.Named("Altar").transform.position;
        int first = deck.handSlots.GetChild(0).GetChild(0).GetComponent<SacrificeTarget>().sacrificeValue;

        // HandCard(0) is read again for the second drag because the first card has left the hand
        // after the first drag.
        Play.Drag(Play.HandCard(0), altar);
        Play.Drag(Play.HandCard(0), altar);
        Assert.Equal(first, Play.Points());
        Assert.Contains("Sacrifice on cooldown", Play.Log.ToString());
        Play.Run(1f);
        // Both cards still reach the discard, so a sacrifice refused during the cooldown still
        // discards its card.
        Assert.Equal(2, deck.discardPile.childCount);
    }
}
