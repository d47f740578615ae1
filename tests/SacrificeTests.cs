/*
 * Checks sacrifice by holding the right mouse button (button 1) over a unit, a health tile and a
 * card, and that letting go early or after the cursor leaves cancels it. Each test starts a seed-1
 * level with the hand dealt and the castle still. Destroyed objects are detected with
 * UnityEngine.Object's overloaded ==, which reports them as null.
 */
using UnityEngine;
using Xunit;

public class SacrificeTests
{
    [Fact]
    public void HoldingTheRightButtonTwoSecondsOnAUnitOrTileSacrificesItForPoints()
    {
        Play.DealtWithCastleStill();
        GameObject soldier = Play.Named("Soldier2");
        SacrificeTarget target = soldier.GetComponent<SacrificeTarget>();
        Play.Mouse(soldier.transform.position);
        Play.Run(0.1f);
        Assert.True(target.objectToActivateOnMouseOver.activeSelf);

        Input.SetButton(1, true);
        Play.Run(1f);
        // One second into the hold the soldier has moved off its start point (1, 2.5, 0); a
        // further 1.1 s completes the sacrifice for 2 points.
        Assert.NotEqual(new Vector3(1f, 2.5f, 0f), soldier.transform.position);
        Play.Run(1.1f);
        Assert.True(soldier == null);
        Assert.Equal(2, Play.Points());
        Input.SetButton(1, false);

        HealthTileManager manager = Play.Find<HealthTileManager>();
        GameObject tile = HealthTileManager.tiles[1];
        int value = tile.GetComponent<TileHealth>().currentHealth;
        int count = manager.TileCount;
        Play.Hold(tile.transform.position, 1, 2.1f);
        Assert.True(tile == null);
        // The tile's currentHealth becomes its points, and it leaves the static tiles list as well
        // as being destroyed.
        Assert.DoesNotContain(tile, HealthTileManager.tiles);
        Assert.Equal(count - 1, manager.TileCount);
        Assert.Equal(2 + value, Play.Points());

        // A card goes to the discard, and is not sacrificed again when it is next drawn.
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        Transform card = deck.handSlots.GetChild(1).GetChild(0);
        Play.Hold(card.position, 1, 2.1f);
        int points = 2 + value + card.GetComponent<SacrificeTarget>().sacrificeValue;
        Assert.Equal(points, Play.Points());
        deck.MoveAllCardsFromDiscardToDraw();
        // With the card first among its siblings after the move back to the draw pile, DrawCard is
        // expected to bring it back under a hand slot without adding its points again.
        card.SetAsFirstSibling();
        deck.DrawCard();
        Play.Run(2f);
        Assert.Equal(deck.handSlots, card.parent.parent);
        Assert.Equal(points, Play.Points());
    }

    [Fact]
    public void LettingGoEarlyCancelsTheSacrifice()
    {
        Play.DealtWithCastleStill();
        GameObject soldier = Play.Named("Soldier2");
        Play.Hold(soldier.transform.position, 1, 1f);
        Play.Run(2f);
        Assert.True(soldier != null);
        Assert.Equal(new Vector3(1f, 2.5f, 0f), soldier.transform.position);
        Assert.Equal(0, Play.Points());
        Assert.Equal(0, Play.Playing(SoundEvent.Sacraficing));

        // Letting go after the cursor has left cancels too.
        Play.Mouse(soldier.transform.position);
        Play.Run(0.1f);
        Input.SetButton(1, true);
        Play.Run(0.5f);
        // Second case: the cursor leaves the soldier 0.5 s into the hold, before the button is
        // released.
        Play.Mouse(new Vector3(3f, -1.5f, 0f));
        Play.Run(0.1f);
        Input.SetButton(1, false);
        Play.Run(2f);
        Assert.True(soldier != null);
        Assert.Equal(0, Play.Points());
    }
}
