using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardAnimationManager : MonoBehaviour
{
    [Header("Draw Animation Settings")]
    public float drawAnimationDuration = 0.8f;
    public float initialDrawDelay = 0.2f; // Delay between drawing each initial card
    public AnimationCurve drawPositionCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve drawScaleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    [Header("Discard Animation Settings")]
    public float discardAnimationDuration = 0.5f;
    public AnimationCurve discardPositionCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve discardScaleCurve = AnimationCurve.EaseInOut(0, 1, 1, 0.1f);
    public float discardRotationSpeed = 720f; // Degrees per second

    // Queue to manage animations
    private Queue<IEnumerator> animationQueue = new Queue<IEnumerator>();
    private bool isAnimating = false;
    private bool isInitialDraw = true;

    // Queue an animation and start processing if not already animating
    public void QueueDrawAnimation(CardDragAndDrop card, Vector3 drawPilePosition, Transform handSlot)
    {
        // Only the first batch of draws is staggered; the flag clears once the queue first drains.
        if (isInitialDraw)
        {
            // Add delay between initial card draws; the queue plays them one after another, so
            // each card waits one fixed delay after the card before it.
            float delay = isAnimating ? initialDrawDelay : 0f;
            animationQueue.Enqueue(AnimateInitialDrawCoroutine(card, drawPilePosition, handSlot, delay));
        }
        else
        {
            // Normal draw animation for subsequent draws
            animationQueue.Enqueue(AnimateDrawCoroutine(card, drawPilePosition, handSlot));
        }
        
        // Only one queue processor runs at a time, so draws and discards play strictly one after
        // another in queue order.
        if (!isAnimating)
            StartCoroutine(ProcessAnimationQueue());
    }

    public void QueueDiscardAnimation(CardDragAndDrop card, Vector3 startPos, Transform discardPile)
    {
        animationQueue.Enqueue(AnimateDiscardCoroutine(card, startPos, discardPile));
        if (!isAnimating)
            StartCoroutine(ProcessAnimationQueue());
    }

    private IEnumerator ProcessAnimationQueue()
    {
        isAnimating = true;
        
        while (animationQueue.Count > 0)
        {
            // Waiting on each coroutine means the next animation never starts until the current
            // one finishes.
            yield return StartCoroutine(animationQueue.Dequeue());
        }
        
        isAnimating = false;
        // Any later draw uses the unstaggered path, even if the initial deal was never flagged
        // finished.
        isInitialDraw = false; // Reset initial draw flag after all animations are complete
    }

    private IEnumerator AnimateInitialDrawCoroutine(CardDragAndDrop card, Vector3 drawPilePosition, Transform handSlot, float delay)
    {
        // Wait for stagger delay
        yield return new WaitForSeconds(delay);
        
        // Start the actual deal animation
        yield return StartCoroutine(AnimateDrawCoroutine(card, drawPilePosition, handSlot));
    }

    private IEnumerator AnimateDrawCoroutine(CardDragAndDrop card, Vector3 startPosition, Transform handSlot)
    {
        Vector3 originalScale = card.transform.localScale;
        Vector3 targetPosition = handSlot.position;
        
        // Set initial position and scale
        card.transform.position = startPosition;
        // Scale starts at zero so the card grows in from the draw pile rather than popping in at
        // full size.
        card.transform.localScale = Vector3.zero;

        float elapsedTime = 0f;
        while (elapsedTime < drawAnimationDuration)
        {
            elapsedTime += Time.deltaTime;
            // Clamping keeps t at 1 on the last frame even when deltaTime overshoots the duration.
            float t = Mathf.Clamp01(elapsedTime / drawAnimationDuration);
            
            // Calculate position and scale based on curves
            float positionT = drawPositionCurve.Evaluate(t);
            float scaleT = drawScaleCurve.Evaluate(t);
            
            card.transform.position = Vector3.Lerp(startPosition, targetPosition, positionT);
            card.transform.localScale = Vector3.Lerp(Vector3.zero, originalScale, scaleT);
            
            yield return null;
        }

        // Ensure final state
        card.transform.SetParent(handSlot, false);
        card.transform.localPosition = Vector3.zero;
        card.transform.localScale = originalScale;
        
        // Ensure card is active and interactable
        card.gameObject.SetActive(true);
        // Interaction is restored only after the card lands, so it cannot be grabbed mid-flight.
        card.SetInteractable(true);

        Debug.Log($"Finished animation for card: {card.name}, Setting active and interactable");
        
        // Notify DeckbuilderSystem that animation is complete
        DeckbuilderSystem deckbuilder = FindObjectOfType<DeckbuilderSystem>();
        if (deckbuilder != null)
        {
            deckbuilder.OnCardAnimationComplete(card.transform);
        }
    }

    private IEnumerator AnimateDiscardCoroutine(CardDragAndDrop card, Vector3 startPos, Transform discardPile)
    {
        Vector3 originalScale = card.transform.localScale;
        Quaternion originalRotation = card.transform.rotation;
        
        // If discard pile position is zero, calculate a proper off-screen position
        Vector3 discardPosition = discardPile.position;
        // A pile at the world origin would leave nowhere visible to fly to, so the target is
        // pushed 50 units up.
        if (discardPosition == Vector3.zero)
        {
            discardPosition += Vector3.up * 50f;
        }
        
        // Detach from hierarchy during animation
        card.transform.SetParent(null, true);

        float elapsedTime = 0f;
        float rotationProgress = 0f;
        
        while (elapsedTime < discardAnimationDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / discardAnimationDuration);
            
            // Calculate position and scale based on curves
            float positionT = discardPositionCurve.Evaluate(t);
            float scaleT = discardScaleCurve.Evaluate(t);
            
            card.transform.position = Vector3.Lerp(startPos, discardPosition, positionT);
            // Scale multiplies the original, so the default curve shrinks from full size to one
            // tenth.
            card.transform.localScale = originalScale * scaleT;
            
            // Add rotation during discard
            rotationProgress += discardRotationSpeed * Time.deltaTime;
            // Spin accumulates from elapsed frames at 720 degrees per second, two full turns per
            // second.
            card.transform.rotation = originalRotation * Quaternion.Euler(0, 0, rotationProgress);
            
            yield return null;
        }

        // Reset card state and deactivate it
        card.transform.SetParent(discardPile, false);
        card.transform.localPosition = Vector3.zero;
        // Left at zero scale and inactive, so a later draw must restore scale; the draw animation
        // rescales from the scale it reads on entry.
        card.transform.localScale = Vector3.zero;
        card.gameObject.SetActive(false);
    }

    // Call this when all initial draws are complete
    public void FinishInitialDraws()
    {
        isInitialDraw = false;
    }
}
