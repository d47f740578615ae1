/*
 * Runs a card deck as three Transform hierarchies: children of drawPile are the draw pile in draw
 * order, each hand card sits under its own slot object under handSlots, and discarded or
 * sacrificed cards become children of discardPile. Start deactivates the pile cards, caches each
 * card's sacrifice value and, a frame later, draws the opening hand. DrawCard takes the first
 * draw-pile child, refilling from the discard pile when it is empty, and passes the card to
 * CardAnimationManager, which reports back through OnCardAnimationComplete to make it interactive.
 * DrawCardsWithValues uses the value cache to move matching cards to the front before drawing
 * them. Inspector booleans act as one-shot toggles polled in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class DeckbuilderSystem : MonoBehaviour
{
    /// <summary>
    /// Parent whose children form the draw pile; DrawCard takes child 0, so sibling order decides
    /// what is drawn next.
    /// </summary>
    public Transform drawPile;
    /// <summary>
    /// Each hand card sits under its own generated HandSlot child of this transform, so a card
    /// counts as in hand when its parent's parent is handSlots.
    /// </summary>
    public Transform handSlots;
    /// <summary>
    /// Parent of discarded and sacrificed cards; its children are moved back to drawPile when a
    /// draw needs them.
    /// </summary>
    public Transform discardPile;
    /// <summary>
    /// Local x distance between neighbouring hand slot centers, used by DistributeHandSlots.
    /// </summary>
    public float handSlotGap = 10f;
    
    /// <summary>
    /// Inspector toggle: any change of this value, on or off, shuffles the draw pile once in the
    /// next Update; oldShuffle holds the last value acted on.
    /// </summary>
    public bool shuffle = false;
    private bool oldShuffle = false;
    
    /// <summary>
    /// Same toggle pattern as shuffle: each flip moves the whole discard pile onto the draw pile
    /// once.
    /// </summary>
    public bool moveAllCardsFromDiscardToDraw = false;
    private bool oldMoveAllCardsFromDiscardToDraw = false;
    
    /// <summary>
    /// Same toggle pattern: each flip draws one card.
    /// </summary>
    public bool drawCard = false;
    private bool oldDrawCard = false;

    public TextMeshPro drawPileCountText;
    public TextMeshPro discardPileCountText;
    
    /// <summary>
    /// Sacrifice value per card object, filled from the draw and discard piles by CacheCardValues
    /// and read by FindMatchingCardsInPile; a card missing here cannot be matched.
    /// </summary>
    private Dictionary<GameObject, int> cardValueCache = new Dictionary<GameObject, int>();
    
    private CardAnimationManager animationManager;
    /// <summary>
    /// Cards handed to an animation by DrawCard and not yet finished; OnCardAnimationComplete and
    /// DiscardCard remove entries.
    /// </summary>
    private List<Transform> cardsBeingAnimated = new List<Transform>();
    /// <summary>
    /// Slot transforms created by DrawCard; DestroySlotImmediately and RemoveCardFromHand remove
    /// them again.
    /// </summary>
    private List<Transform> handSlotList = new List<Transform>();

    void Start()
    {
        // A CardAnimationManager is added when none exists, so the draws started below can
        // animate.
        animationManager = GetComponent<CardAnimationManager>();
        if (animationManager == null)
        {
            animationManager = gameObject.AddComponent<CardAnimationManager>();
        }
        
        // Order matters: cards are deactivated and reset first, values are cached while every card
        // is still in a pile, and drawing is started last.
        InitAllCards();
        CacheCardValues();
        StartCoroutine(InitialDraw());
    }

    IEnumerator InitialDraw()
    {
        // Waits one frame before the first draw.
        yield return null;
        
        // Draws up to three cards 0.1 s apart; an empty draw pile skips the step without waiting,
        // so fewer cards are drawn and discards are not pulled back here.
        for (int i = 0; i < 3; i++)
        {
            if (drawPile.childCount > 0)
            {
                DrawCard();
                yield return new WaitForSeconds(0.1f);
            }
        }
        
        UpdateCounters();
        // Called after the loop even when no card was drawn.
        animationManager.FinishInitialDraws();
    }

    void Update()
    {
        // Comparing with the remembered value makes each Inspector flip act once instead of every
        // frame.
        if (oldShuffle != shuffle)
        {
            ShuffleDrawPile();
            oldShuffle = shuffle;
        }
        
        if (moveAllCardsFromDiscardToDraw != oldMoveAllCardsFromDiscardToDraw)
        {
            MoveAllCardsFromDiscardToDraw();
            oldMoveAllCardsFromDiscardToDraw = moveAllCardsFromDiscardToDraw;
        }
        
        if (drawCard != oldDrawCard)
        {
            DrawCard();
            oldDrawCard = drawCard;
        }
        
        // Runs every frame, so slot spacing and counters also catch up with slots whose Destroy
        // only took effect at the end of the previous frame.
        DistributeHandSlots();
        UpdateCounters();
    }

    void InitAllCards()
    {
        // Children without CardDragAndDrop are left untouched.
        for (int i = 0; i < drawPile.childCount; i++)
        {
            CardDragAndDrop card = drawPile.GetChild(i).GetComponent<CardDragAndDrop>();
            if (card != null)
            {
                card.SetDeckbuilder(this);
                // Pile cards stay inactive until DrawCard activates them.
                card.gameObject.SetActive(false);
                card.transform.localPosition = Vector3.zero;
                card.transform.localScale = Vector3.one;
            }
        }
        
        UpdateCounters();
    }
    
    public void ShuffleDrawPile()
    {
        List<Transform> cards = new List<Transform>();
        // Children are detached from the last index down; each detach removes one child, so
        // counting down keeps the remaining indices valid.
        for (int i = drawPile.childCount - 1; i >= 0; i--)
        {
            Transform child = drawPile.GetChild(i);
            cards.Add(child);
            child.parent = null;
        }
        
        // OrderBy reads Random.value once per card as its sort key, giving a random permutation.
        cards = cards.OrderBy(x => Random.value).ToList();
        
        foreach (Transform card in cards)
        {
            // Reattaching in shuffled order sets the sibling order, which is the draw order, with
            // each card reset to the pile's origin at unit scale.
            card.SetParent(drawPile);
            card.localPosition = Vector3.zero;
            card.localScale = Vector3.one;
        }
        
        UpdateCounters();
        Debug.Log($"Shuffled {cards.Count} cards");
    }
    
    public void MoveAllCardsFromDiscardToDraw()
    {
        // Captured before the loop, since childCount drops to zero as cards leave.
        int movedCount = discardPile.childCount;
        // Each card is appended to the end of drawPile, so discards land below the existing draw
        // cards in reverse discard order; their active state is not changed here.
        for (int i = discardPile.childCount - 1; i >= 0; i--)
        {
            Transform child = discardPile.GetChild(i);
            child.SetParent(drawPile);
            child.localPosition = Vector3.zero;
            child.localScale = Vector3.one;
        }
        
        UpdateCounters();
        Debug.Log($"Moved {movedCount} cards from discard to draw");
    }
    
    void CacheCardValues()
    {
        // The cache is rebuilt from scratch, so cards currently in hand or in flight have no entry
        // afterwards.
        cardValueCache.Clear();
        
        for (int i = 0; i < drawPile.childCount; i++)
        {
            GameObject card = drawPile.GetChild(i).gameObject;
            int value = GetCardValue(card);
            cardValueCache[card] = value;
        }
        
        for (int i = 0; i < discardPile.childCount; i++)
        {
            GameObject card = discardPile.GetChild(i).gameObject;
            int value = GetCardValue(card);
            cardValueCache[card] = value;
        }
    }
    
    /// <summary>
    /// Looks on the card itself first, then in its children including inactive ones (the true
    /// argument), since pile cards are inactive; a card with no SacrificeTarget counts as value 1.
    /// </summary>
    int GetCardValue(GameObject card)
    {
        SacrificeTarget target = card.GetComponent<SacrificeTarget>();
        if (target != null)
        {
            return target.sacrificeValue;
        }
        
        target = card.GetComponentInChildren<SacrificeTarget>(true);
        if (target != null)
        {
            return target.sacrificeValue;
        }
        
        return 1;
    }
    
    public void DrawCardsWithValues(List<int> targetValues)
    {
        // A null or empty request only logs a warning and starts no coroutine.
        if (targetValues == null || targetValues.Count == 0)
        {
            Debug.LogWarning("No card values specified to draw!");
            return;
        }
        
        Debug.Log($"Attempting to draw cards with values: {string.Join(", ", targetValues)}");
        
        // The cache is filled only when empty; a non-empty cache is reused as is.
        if (cardValueCache.Count == 0)
        {
            CacheCardValues();
        }
        
        StartCoroutine(DrawCardsWithValuesCoroutine(targetValues));
    }
    
    IEnumerator DrawCardsWithValuesCoroutine(List<int> targetValues)
    {
        // Works on a copy, so the caller's list is not changed while matches are crossed off.
        List<int> valuesToFind = new List<int>(targetValues);
        List<GameObject> foundCards = new List<GameObject>();
        
        FindMatchingCardsInPile(drawPile, valuesToFind, foundCards);
        
        // Fallback when the draw pile cannot cover the request: the discard pile is merged in and
        // shuffled, the cache rebuilt, and only the still missing values are searched. Example:
        // requesting [2, 2, 3] from a draw pile holding one 2 and one 3 leaves [2] for this second
        // pass.
        if (valuesToFind.Count > 0 && discardPile.childCount > 0)
        {
            Debug.Log($"Need {valuesToFind.Count} more cards, checking discard pile...");
            
            MoveAllCardsFromDiscardToDraw();
            ShuffleDrawPile();
            
            CacheCardValues();
            
            FindMatchingCardsInPile(drawPile, valuesToFind, foundCards);
        }
        
        // A partial match is still drawn; the coroutine ends early only when nothing matched.
        if (foundCards.Count < targetValues.Count)
        {
            Debug.LogWarning($"Could only find {foundCards.Count} out of {targetValues.Count} requested cards!");
            if (foundCards.Count == 0)
            {
                yield break;
            }
        }
        
        Debug.Log($"Found {foundCards.Count} cards to draw");
        
        foreach (GameObject card in foundCards)
        {
            if (card == null) continue;
            
            // A card that left the draw pile during the waits between draws is skipped.
            if (card.transform.parent != drawPile)
            {
                Debug.LogWarning($"Card {card.name} is not in draw pile!");
                continue;
            }
            
            // Moving the card to child 0 makes the next DrawCard take exactly this card.
            card.transform.SetAsFirstSibling();
            
            DrawCard();
            
            // Draws are spaced 0.5 s apart.
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    /// <summary>
    /// Each card fills at most one requested value, and each value is crossed off once; the scan
    /// stops when nothing is left to find. A card found by an earlier scan is not matched again.
    /// </summary>
    void FindMatchingCardsInPile(Transform pile, List<int> valuesToFind, List<GameObject> foundCards)
    {
        for (int pileIndex = 0; pileIndex < pile.childCount && valuesToFind.Count > 0; pileIndex++)
        {
            GameObject card = pile.GetChild(pileIndex).gameObject;
            
            // Cards already taken and cards without a cache entry, such as ones added after the
            // last CacheCardValues, are not matched.
            if (!foundCards.Contains(card) && cardValueCache.TryGetValue(card, out int cardValue))
            {
                for (int i = 0; i < valuesToFind.Count; i++)
                {
                    // The first equal requested value is removed; RemoveAt is followed by break,
                    // so the shifted list is not walked further.
                    if (valuesToFind[i] == cardValue)
                    {
                        foundCards.Add(card);
                        valuesToFind.RemoveAt(i);
                        Debug.Log($"Found card with value {cardValue} for drawing");
                        break;
                    }
                }
            }
        }
    }

    public void DrawCard()
    {
        // An empty draw pile is refilled from the discard pile and shuffled before drawing; with
        // both piles empty nothing is drawn.
        if (drawPile.childCount == 0)
        {
            if (discardPile.childCount > 0)
            {
                MoveAllCardsFromDiscardToDraw();
                ShuffleDrawPile();
            }
            else
            {
                Debug.LogWarning("No cards to draw!");
                UpdateCounters();
                return;
            }
        }
        
        if (drawPile.childCount > 0)
        {
            // The slot is created before the card is taken so the animation has a target; it is
            // appended as the last child, so the new card ends at the right of the hand.
            GameObject slot = new GameObject("HandSlot");
            Transform slotTransform = slot.transform;
            slotTransform.SetParent(handSlots);
            slotTransform.localPosition = Vector3.zero;
            handSlotList.Add(slotTransform);
            
            Transform cardTransform = drawPile.GetChild(0);
            CardDragAndDrop card = cardTransform.GetComponent<CardDragAndDrop>();
            
            // Without CardDragAndDrop the new slot is removed again and the card stays at the top
            // of the draw pile.
            if (card == null)
            {
                Debug.LogError("No CardDragAndDrop component found!");
                Destroy(slot);
                handSlotList.Remove(slotTransform);
                UpdateCounters();
                return;
            }
            
            // World position of the pile, used as the animation's starting point.
            Vector3 startPosition = drawPile.position;
            
            // Detaching with worldPositionStays true takes the card out of the pile at once, so
            // drawPile.childCount and the counter drop immediately while the card keeps its place
            // on screen.
            card.transform.SetParent(null, true);
            
            card.gameObject.SetActive(true);
            card.SetDeckbuilder(this);
            // Interaction stays off until OnCardAnimationComplete, or the direct placement below,
            // switches it on.
            card.SetInteractable(false);
            
            cardsBeingAnimated.Add(cardTransform);
            
            if (animationManager != null)
            {
                animationManager.QueueDrawAnimation(card, startPosition, slotTransform);
            }
            else
            {
                Debug.Log($"No animation manager, direct placement for card: {card.name}");
                // Fallback placement: parented to the slot at its origin and usable at once, with
                // no animation tracking left behind.
                card.transform.SetParent(slotTransform, false);
                card.gameObject.SetActive(true);
                card.transform.localPosition = Vector3.zero;
                card.transform.localScale = Vector3.one;
                card.SetInteractable(true);
                cardsBeingAnimated.Remove(cardTransform);
            }
            
            UpdateCounters();
        }
    }

    public void DistributeHandSlots()
    {
        if (handSlots.childCount == 0) return;

        // Slots are centered on x = 0. Example: 3 slots with a gap of 10 give totalGap 20 and x
        // positions -10, 0 and 10.
        float totalGap = (handSlots.childCount - 1) * handSlotGap;

        for (int i = 0; i < handSlots.childCount; i++)
        {
            Transform slot = handSlots.GetChild(i);
            float xPos = (i * handSlotGap) - (totalGap * 0.5f);
            slot.localPosition = new Vector3(xPos, 0, 0);
        }
    }

    public void DiscardCard(CardDragAndDrop card)
    {
        if (card == null) return;
        
        // Position and parent slot are read before anything changes, since the animation start and
        // the slot cleanup need the card's place in the hand.
        Vector3 cardStartPosition = card.transform.position;
        Transform slot = card.transform.parent;
        
        cardsBeingAnimated.Remove(card.transform);
        card.SetInteractable(false);
        
        if (animationManager != null)
        {
            animationManager.QueueDiscardAnimation(card, cardStartPosition, discardPile);
            // The slot is destroyed after the discard animation's duration instead of at once.
            StartCoroutine(DestroySlotAfterDelay(slot, animationManager.discardAnimationDuration));
        }
        else
        {
            card.transform.SetParent(discardPile, false);
            card.transform.localPosition = Vector3.zero;
            // Without an animation the card is hidden at zero scale and deactivated in the discard
            // pile.
            card.transform.localScale = Vector3.zero;
            card.gameObject.SetActive(false);
            DestroySlotImmediately(slot);
        }
        
        UpdateCounters();
    }

    public void SacrificeCard(CardDragAndDrop card)
    {
        // Logged before the null check; DebugCardStatus handles a null card by itself.
        DebugCardStatus("BEFORE Sacrifice", card);
        
        if (card == null) return;
        
        Debug.Log($"Sacrificing card: {card.name}");
        
        Transform slot = card.transform.parent;
        
        // A sacrifice skips animation: the card goes straight into the discard pile, inactive, at
        // unit scale.
        card.transform.SetParent(discardPile, false);
        card.transform.localPosition = Vector3.zero;
        card.transform.localScale = Vector3.one;
        card.gameObject.SetActive(false);

        // The slot is destroyed only when the card's parent really is a hand slot.
        if (slot != null && slot.parent == handSlots)
        {
            Destroy(slot.gameObject);
            DistributeHandSlots();
        }
        else
        {
            Debug.LogWarning($"Card {card.name} was not in a valid hand slot!");
        }

        UpdateCounters();
        DebugCardStatus("AFTER Sacrifice", card);
        Debug.Log($"Card {card.name} sacrificed and moved to discard pile");
    }
    
    System.Collections.IEnumerator DestroySlotAfterDelay(Transform slot, float delay)
    {
        // If the slot was destroyed in the meantime, Unity's null comparison in
        // DestroySlotImmediately turns this into a no-op.
        yield return new WaitForSeconds(delay);
        DestroySlotImmediately(slot);
    }
    
    void DestroySlotImmediately(Transform slot)
    {
        // Only slots that are children of handSlots are destroyed; a null or already destroyed
        // slot is ignored.
        if (slot != null && slot.parent == handSlots)
        {
            Destroy(slot.gameObject);
            handSlotList.Remove(slot);
            DistributeHandSlots();
            UpdateCounters();
        }
    }
    
    public void RemoveCardFromHand(CardDragAndDrop card)
    {
        // Expects a non-null card whose parent is its hand slot. Destroying the slot also destroys
        // its children, so the card has to be moved out of the slot before the end of the frame to
        // survive.
        Transform slot = card.transform.parent;
        if (slot != null && slot.parent == handSlots)
        {
            Destroy(slot.gameObject);
            handSlotList.Remove(slot);
            DistributeHandSlots();
            UpdateCounters();
        }
    }
    
    public void UpdateCounters()
    {
        // Both texts are optional; a missing one is skipped.
        if (drawPileCountText != null)
        {
            drawPileCountText.text = drawPile.childCount.ToString();
        }
        
        if (discardPileCountText != null)
        {
            discardPileCountText.text = discardPile.childCount.ToString();
        }
    }
    
    public void OnCardAnimationComplete(Transform cardTransform)
    {
        // Only a card that ended up inside a hand slot is reactivated and made interactive; any
        // other card is just dropped from tracking.
        if (cardTransform.parent != null && cardTransform.parent.parent == handSlots)
        {
            cardTransform.gameObject.SetActive(true);
            
            CardDragAndDrop card = cardTransform.GetComponent<CardDragAndDrop>();
            if (card != null)
            {
                card.SetInteractable(true);
            }
        }
        
        cardsBeingAnimated.Remove(cardTransform);
        UpdateCounters();
    }
    
    public void DebugCardStatus(string action, CardDragAndDrop card)
    {
        if (card == null)
        {
            Debug.Log($"[{action}] Card is null!");
            return;
        }
        
        // Uses ?. on the parent because a card outside any pile or slot has none.
        Debug.Log($"[{action}] Card: {card.name}, " +
                  $"Active: {card.gameObject.activeSelf}, " +
                  $"Parent: {card.transform.parent?.name}, " +
                  $"In DrawPile: {card.transform.parent == drawPile}, " +
                  $"In DiscardPile: {card.transform.parent == discardPile}, " +
                  $"In HandSlots: {card.transform.parent?.parent == handSlots}");
    }
}
