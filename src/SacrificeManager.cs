/*
 * Turns cards into sacrifice points and spends those points on rewards. SacrificeCard reads a
 * card's value from its SacrificeTarget component, adds it to the running total and hands the card
 * to DeckbuilderSystem. AddReward spends the total on one category by picking random affordable
 * prefabs from that category's list until nothing more fits, and the unspent remainder becomes the
 * new total. Each change to the total is pushed to the text display. The deckbuilder is found on
 * first use if unassigned, while the soldier spawner and health tile manager are looked up on
 * every reward.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class SacrificeManager : MonoBehaviour
{
    /// <summary>
    /// Found with FindObjectOfType on first use when left unassigned, then kept in this field for
    /// later calls.
    /// </summary>
    public DeckbuilderSystem deckbuilderSystem;

    [Header("UI")]
    public TextMeshPro sacrificeValueText;

    /// <summary>
    /// Each prefab's cost comes from a SacrificeTarget on it or its children; entries costing zero
    /// or less are never chosen by the reward loops.
    /// </summary>
    [Header("Reward Prefab Lists")]
    public List<GameObject> soldierPrefabs;
    public List<GameObject> cardPrefabs;
    public List<GameObject> healthPrefabs;

    /// <summary>
    /// Points available to spend; raised by AddSacrificeValue and replaced by the leftover after
    /// each reward purchase.
    /// </summary>
    private int sacrificeValue = 0;
    /// <summary>
    /// Starts at zero, so while Time.time is still below SACRIFICE_COOLDOWN a first sacrifice is
    /// refused as being on cooldown.
    /// </summary>
    private float lastSacrificeTime = 0f;
    private const float SACRIFICE_COOLDOWN = 1f;

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject.
    /// </summary>
    public static SacrificeManager Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        UpdateUI();
    }

    /// <summary>
    /// Returns the points gained, or 0 when the card is null, the call comes within one second of
    /// the last accepted sacrifice, or the card has no positive value; in those cases the total and
    /// the card are left as they were.
    /// </summary>
    public int SacrificeCard(CardDragAndDrop card)
    {
        if (card == null)
        {
            Debug.LogError("Cannot sacrifice null card!");
            return 0;
        }

        if (Time.time - lastSacrificeTime < SACRIFICE_COOLDOWN)
        {
            Debug.Log("Sacrifice on cooldown, please wait...");
            return 0;
        }

        int cardValue = GetCardSacrificeValue(card.gameObject);

        if (cardValue <= 0)
        {
            Debug.LogWarning($"Card {card.name} has no valid sacrifice value!");
            return 0;
        }

        // The cooldown clock restarts only for an accepted card, so rejected attempts do not delay
        // the next one.
        lastSacrificeTime = Time.time;

        // Adding first means reward objects pulse and the display updates before the card is
        // handed to the deckbuilder.
        AddSacrificeValue(cardValue);

        MoveCardToDiscardPileInstantly(card);

        Debug.Log($"Sacrificed card {card.name} for {cardValue} points. Total: {sacrificeValue}");
        SimpleSoundManager.Instance?.PlaySound(SoundEvent.Sacraficed);
        return cardValue;
    }

    void MoveCardToDiscardPileInstantly(CardDragAndDrop card)
    {
        if (deckbuilderSystem == null)
        {
            deckbuilderSystem = FindObjectOfType<DeckbuilderSystem>();
            if (deckbuilderSystem == null)
            {
                Debug.LogError("No DeckbuilderSystem found in scene!");
                return;
            }
        }

        deckbuilderSystem.SacrificeCard(card);
    }

    /// <summary>
    /// Checks the object itself before its children; GetComponentInChildren with true also searches
    /// inactive children, so a hidden SacrificeTarget still counts. The first one found supplies
    /// the value.
    /// </summary>
    int GetCardSacrificeValue(GameObject cardObject)
    {
        if (cardObject == null) return 0;

        SacrificeTarget target = cardObject.GetComponent<SacrificeTarget>();
        if (target != null)
        {
            return target.sacrificeValue;
        }

        target = cardObject.GetComponentInChildren<SacrificeTarget>(true);
        if (target != null)
        {
            return target.sacrificeValue;
        }

        Debug.LogWarning($"Card {cardObject.name} has no SacrificeTarget component!");
        return 0;
    }

    /// <summary>
    /// Takes any value, so a negative one lowers the total. Every call also plays the point sound
    /// and pulses the scene's reward objects.
    /// </summary>
    public void AddSacrificeValue(int value)
    {
        sacrificeValue += value;
        SimpleSoundManager.Instance?.PlaySound(SoundEvent.SacrificePointAdded);
        Debug.Log($"Sacrificed for {value} points. Total: {sacrificeValue}");
        NotifyRewardButtonsAfterSacrifice();
        UpdateUI();
    }

    /// <summary>
    /// Does nothing when the total is zero or below; a category the switch does not handle leaves
    /// the total untouched.
    /// </summary>
    public void AddReward(RewardCategory category)
    {
        if (sacrificeValue <= 0)
        {
            Debug.Log("No sacrifice points available!");
            return;
        }

        Debug.Log($"Adding {category} reward with {sacrificeValue} points");

        switch (category)
        {
            case RewardCategory.Soldier:
                CalculateAndSpawnSoldiers();
                break;
            case RewardCategory.Card:
                CalculateAndDrawCards();
                break;
            case RewardCategory.Health:
                CalculateAndAddHealth();
                break;
        }
    }

    void CalculateAndSpawnSoldiers()
    {
        SoldierSpawner spawner = FindObjectOfType<SoldierSpawner>();

        if (spawner == null)
        {
            Debug.LogError("No SoldierSpawner found in scene!");
            return;
        }

        Debug.Log($"Calculating soldiers for {sacrificeValue} points");

        // Each prefab's cost is read once here so the loops below reuse it instead of repeating
        // component lookups.
        Dictionary<GameObject, int> soldierValues = new Dictionary<GameObject, int>();
        foreach (var prefab in soldierPrefabs)
        {
            int value = GetPrefabSacrificeValue(prefab);
            soldierValues[prefab] = value;
            Debug.Log($"Cached: {prefab.name} = {value}");
        }

        int remaining = sacrificeValue;
        List<GameObject> spawned = new List<GameObject>();

        List<GameObject> availablePrefabs = new List<GameObject>();
        foreach (var prefab in soldierPrefabs)
        {
            int value = soldierValues[prefab];
            if (value > 0 && value <= remaining)
            {
                availablePrefabs.Add(prefab);
            }
        }

        // Ordered by cost, highest first; the pick inside the loop is still uniform over whatever
        // currently fits.
        availablePrefabs.Sort((a, b) => soldierValues[b].CompareTo(soldierValues[a]));

        // Random fill: with costs 3 and 5 and 9 points, picking 5 leaves 4, then only 3 fits,
        // leaving 1, which buys nothing, so two soldiers spawn and the total becomes 1.
        while (remaining > 0 && availablePrefabs.Count > 0)
        {
            List<GameObject> possibleOptions = new List<GameObject>();
            foreach (var prefab in availablePrefabs)
            {
                if (soldierValues[prefab] <= remaining)
                {
                    possibleOptions.Add(prefab);
                }
            }

            if (possibleOptions.Count == 0) break;

            GameObject chosenPrefab = possibleOptions[Random.Range(0, possibleOptions.Count)];
            int prefabValue = soldierValues[chosenPrefab];

            spawned.Add(chosenPrefab);
            remaining -= prefabValue;

            Debug.Log($"Chose soldier: {chosenPrefab.name}, Value: {prefabValue}, New remaining: {remaining}");
        }

        foreach (GameObject soldierPrefab in spawned)
        {
            int prefabValue = soldierValues[soldierPrefab];
            Debug.Log($"Spawning soldier: {soldierPrefab.name} with value {prefabValue}");

            // The spawner receives the cost, not the prefab, so it decides what to spawn from that
            // number.
            spawner.SpawnByValue(prefabValue);
        }

        int spentOnSoldiers = sacrificeValue - remaining;

        Debug.Log($"Spawned {spawned.Count} soldiers for {spentOnSoldiers} points. Remaining: {remaining}");

        sacrificeValue = remaining;
        UpdateUI();
    }

    void CalculateAndDrawCards()
    {
        AddRandomCardsToHand();
    }

    /// <summary>
    /// Same fill as the soldier path but collecting values: a value is listed once per prefab that
    /// has it, so with prefab costs 1, 1 and 2 a value of 1 is picked two times in three. Costs are
    /// re-read on every pass.
    /// </summary>
    void AddRandomCardsToHand()
    {
        if (deckbuilderSystem == null)
        {
            deckbuilderSystem = FindObjectOfType<DeckbuilderSystem>();
            if (deckbuilderSystem == null)
            {
                Debug.LogError("No DeckbuilderSystem found in scene!");
                return;
            }
        }

        if (cardPrefabs.Count == 0)
        {
            Debug.LogError("No card prefabs assigned!");
            return;
        }

        int remaining = sacrificeValue;
        List<int> drawnCardValues = new List<int>();

        while (remaining > 0)
        {
            List<int> possibleValues = new List<int>();
            foreach (var prefab in cardPrefabs)
            {
                int prefabValue = GetPrefabSacrificeValue(prefab);
                if (prefabValue > 0 && prefabValue <= remaining)
                {
                    possibleValues.Add(prefabValue);
                }
            }

            if (possibleValues.Count == 0)
            {
                break;
            }

            int chosenValue = possibleValues[Random.Range(0, possibleValues.Count)];
            drawnCardValues.Add(chosenValue);
            remaining -= chosenValue;
        }

        // When no value fits, the total is kept and no draw request is sent.
        if (drawnCardValues.Count == 0)
        {
            Debug.Log("No cards can be drawn with current sacrifice value!");
            return;
        }

        // The deckbuilder gets only the list of values and chooses the actual cards itself.
        deckbuilderSystem.DrawCardsWithValues(drawnCardValues);

        int spent = sacrificeValue - remaining;
        Debug.Log($"Drawing {drawnCardValues.Count} cards (values: {string.Join(", ", drawnCardValues)}) for {spent} points");
        sacrificeValue = remaining;
        UpdateUI();
    }

    void CalculateAndAddHealth()
    {
        HealthTileManager healthTileManager = Object.FindObjectOfType<HealthTileManager>();
        if (healthTileManager == null)
        {
            Debug.LogError("No HealthTileManager found in scene!");
            return;
        }

        if (healthPrefabs.Count == 0)
        {
            Debug.LogError("No health prefabs assigned!");
            return;
        }

        int remaining = sacrificeValue;
        List<GameObject> healthPrefabsToAdd = new List<GameObject>();

        while (remaining > 0)
        {
            // Counts tiles already chosen in this call against the cap, so planning stops once
            // existing plus planned tiles reach maxTiles; without limitTiles the cap is ignored.
            if (healthTileManager.limitTiles && healthTileManager.TileCount + healthPrefabsToAdd.Count >= healthTileManager.maxTiles)
            {
                Debug.LogWarning($"MAX TILES REACHED: {healthTileManager.TileCount}/{healthTileManager.maxTiles}. Cannot add more health tiles.");
                break;
            }

            List<GameObject> possiblePrefabs = new List<GameObject>();
            foreach (var prefab in healthPrefabs)
            {
                int value = GetPrefabSacrificeValue(prefab);
                if (value > 0 && value <= remaining)
                {
                    possiblePrefabs.Add(prefab);
                }
            }

            if (possiblePrefabs.Count == 0)
            {
                break;
            }

            GameObject chosenPrefab = possiblePrefabs[Random.Range(0, possiblePrefabs.Count)];
            healthPrefabsToAdd.Add(chosenPrefab);
            remaining -= GetPrefabSacrificeValue(chosenPrefab);
        }

        int addedTiles = 0;
        foreach (var prefab in healthPrefabsToAdd)
        {
            // Rechecks against the live count, since each successful add raises TileCount.
            if (healthTileManager.limitTiles && healthTileManager.TileCount >= healthTileManager.maxTiles)
            {
                Debug.LogWarning("Stopping: Max tiles reached while adding health tiles.");
                break;
            }

            if (healthTileManager.AddHealthTileFromPrefab(prefab))
            {
                addedTiles++;
            }
            else
            {
                remaining += GetPrefabSacrificeValue(prefab);
            }
        }

        // Points are charged only for added tiles; one that AddHealthTileFromPrefab did not add is
        // given back above.
        int totalSpent = sacrificeValue - remaining;

        if (addedTiles < healthPrefabsToAdd.Count)
        {
            Debug.Log($"Added {addedTiles} out of {healthPrefabsToAdd.Count} health tiles (max tiles reached). Spent {totalSpent} points.");
        }
        else
        {
            Debug.Log($"Added {addedTiles} health tiles for {totalSpent} points.");
        }

        sacrificeValue = remaining;
        UpdateUI();
    }

    /// <summary>
    /// Same lookup as GetCardSacrificeValue; a null prefab or one without SacrificeTarget yields 0,
    /// which the reward loops treat as unaffordable.
    /// </summary>
    int GetPrefabSacrificeValue(GameObject prefab)
    {
        if (prefab == null) return 0;

        SacrificeTarget target = prefab.GetComponent<SacrificeTarget>();
        if (target != null)
        {
            return target.sacrificeValue;
        }

        target = prefab.GetComponentInChildren<SacrificeTarget>(true);
        if (target != null)
        {
            return target.sacrificeValue;
        }

        Debug.LogWarning($"Prefab {prefab.name} has no SacrificeTarget component!");
        return 0;
    }

    /// <summary>
    /// Skipped when no text is assigned; the total itself still changes.
    /// </summary>
    void UpdateUI()
    {
        if (sacrificeValueText != null)
        {
            sacrificeValueText.text = sacrificeValue.ToString();
        }
    }

    public int GetCurrentValue() => sacrificeValue;

    /// <summary>
    /// FindObjectsOfType returns only active RewardObjects, so inactive ones do not pulse.
    /// </summary>
    void NotifyRewardButtonsAfterSacrifice()
    {
        RewardObject[] rewardObjects = FindObjectsOfType<RewardObject>();

        foreach (RewardObject reward in rewardObjects)
        {
            if (reward != null)
            {
                reward.TriggerPulseEffect();
            }
        }
    }
}
