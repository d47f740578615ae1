/*
 * Plays game sound events through pools of reusable AudioSource objects. SoundClip entries set in
 * the inspector map each SoundEvent to its clips and playback settings; Initialize, run by the
 * first instance in Awake, builds a lookup by event and a queue of inactive sources per event, all
 * parented under one pool object. Each play call takes a source from the event's queue, or creates
 * or takes over one when the queue is empty, then sets clip, position and pitch and starts it.
 * Non-looping sources return to a queue through a delayed coroutine or the per-frame check in
 * Update, and the queue is found by searching the events' clip lists for the clip played.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Serializable so inspector lists of it are saved; one entry holds every setting for one event.
/// </summary>
[System.Serializable]
public class SoundClip
{
    public SoundEvent soundEvent;
    public List<AudioClip> clips;

    [Range(0, 1)] public float volume = 1f;
    [Header("Play Settings")]
    public bool loop = false;
    public bool playOnAwake = false;
    public bool randomFromList = true;
    /// <summary>
    /// Cap on playing sources of this event; once reached with an empty queue,
    /// GetAudioSourceFromPool takes over a busy source instead of creating another.
    /// </summary>
    public int maxInstances = 10; 
    /// <summary>
    /// Seconds before the return coroutine first checks the source; a clip still playing then is
    /// waited out to its end.
    /// </summary>
    public float instanceLifetime = 2f; 

    /// <summary>
    /// When set, PlaySpecificClipAtPosition picks a pitch uniformly between minPitch and maxPitch;
    /// otherwise the source keeps its current pitch, which is 1 after a return to the pool.
    /// </summary>
    public bool useVariation = false;
    [Header("Variation Settings")]
    [Range(0.8f, 1.2f)] public float minPitch = 0.9f;
    [Range(0.8f, 1.2f)] public float maxPitch = 1.1f;

    [Header("Audio Source Settings")]
    public bool is2D = true;
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
    public float minDistance = 1f;
    public float maxDistance = 50f;
}
public class SimpleSoundManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance, which also survives scene loads; later instances destroy
    /// themselves.
    /// </summary>
    public static SimpleSoundManager Instance;

    [Header("Sound Clips")]
    public List<SoundClip> soundClips;

    [Header("Pool Settings")]
    public int initialPoolSize = 20;

    private Dictionary<SoundEvent, SoundClip> soundDictionary = new Dictionary<SoundEvent, SoundClip>();
    private Dictionary<SoundEvent, Queue<AudioSource>> soundPools = new Dictionary<SoundEvent, Queue<AudioSource>>();
    /// <summary>
    /// Holds the pending return coroutine of each source so StopSound and a replay can cancel it.
    /// </summary>
    private Dictionary<AudioSource, Coroutine> returnToPoolCoroutines = new Dictionary<AudioSource, Coroutine>();
    /// <summary>
    /// Parent of every created source, which lets the scans over its children see all of them.
    /// </summary>
    private Transform audioSourcePool;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Initialize();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Initialize()
    {
        audioSourcePool = new GameObject("AudioSourcePool").transform;
        audioSourcePool.SetParent(transform);

        foreach (var soundClip in soundClips)
        {
            // A later entry with the same event replaces the earlier one in both dictionaries; the
            // earlier entry's sources stay under the pool but are no longer queued.
            soundDictionary[soundClip.soundEvent] = soundClip;
            soundPools[soundClip.soundEvent] = new Queue<AudioSource>();

            for (int i = 0; i < initialPoolSize; i++)
            {
                AudioSource source = CreateAudioSource(soundClip);
                source.gameObject.SetActive(false);
                soundPools[soundClip.soundEvent].Enqueue(source);
            }

            // Plays while entries are still being registered, so at this point only this event and
            // earlier ones are known.
            if (soundClip.playOnAwake && soundClip.clips != null && soundClip.clips.Count > 0)
            {
                PlaySound(soundClip.soundEvent);
            }
        }
    }

    private AudioSource CreateAudioSource(SoundClip soundClip)
    {
        GameObject sourceObj = new GameObject($"AudioSource_{soundClip.soundEvent}");
        sourceObj.transform.SetParent(audioSourcePool);

        AudioSource source = sourceObj.AddComponent<AudioSource>();
        source.volume = soundClip.volume;
        source.loop = soundClip.loop;
        source.playOnAwake = false;

        if (soundClip.is2D)
        {
            source.spatialBlend = 0f;
        }
        else
        {
            source.spatialBlend = 1f;
            source.rolloffMode = soundClip.rolloffMode;
            source.minDistance = soundClip.minDistance;
            source.maxDistance = soundClip.maxDistance;
        }

        return source;
    }

    /// <summary>
    /// Plays at the world origin; for a 2D source, with spatial blend 0, the position does not
    /// affect what is heard.
    /// </summary>
    public AudioSource PlaySound(SoundEvent soundEvent)
    {
        return PlaySoundAtPosition(soundEvent, Vector3.zero);
    }

    public AudioSource PlaySoundAtPosition(SoundEvent soundEvent, Vector3 position)
    {
        return PlaySpecificClipAtPosition(soundEvent, position, -1);
    }

    public AudioSource PlaySpecificClip(SoundEvent soundEvent, int clipIndex)
    {
        return PlaySpecificClipAtPosition(soundEvent, Vector3.zero, clipIndex);
    }

    /// <summary>
    /// Returns the playing source, or null when the event is unknown, has no clips, or no source
    /// can be had. A valid clipIndex wins; otherwise a random clip if randomFromList is set, else
    /// the first clip.
    /// </summary>
    public AudioSource PlaySpecificClipAtPosition(SoundEvent soundEvent, Vector3 position, int clipIndex = -1)
    {
        if (!soundDictionary.ContainsKey(soundEvent))
        {
            Debug.LogWarning($"No sound clip found for: {soundEvent}");
            return null;
        }

        SoundClip clipData = soundDictionary[soundEvent];
        if (clipData.clips == null || clipData.clips.Count == 0)
        {
            Debug.LogWarning($"No audio clips assigned for: {soundEvent}");
            return null;
        }

        AudioSource source = GetAudioSourceFromPool(soundEvent);
        if (source == null)
        {
            Debug.LogWarning($"No AudioSource available for: {soundEvent}");
            return null;
        }

        AudioClip clipToPlay;
        if (clipIndex >= 0 && clipIndex < clipData.clips.Count)
        {
            clipToPlay = clipData.clips[clipIndex];
        }
        else if (clipData.randomFromList)
        {
            clipToPlay = clipData.clips[Random.Range(0, clipData.clips.Count)];
        }
        else
        {
            clipToPlay = clipData.clips[0];
        }

        source.clip = clipToPlay;
        source.transform.position = position;
        source.gameObject.SetActive(true);

        if (clipData.useVariation)
        {
            source.pitch = Random.Range(clipData.minPitch, clipData.maxPitch);
            source.Play();
        }
        else
        {
            source.Play();
        }

        // Looping sources get no return timer and stay out of the pool until StopSound is called.
        if (!clipData.loop)
        {
            SetupReturnToPool(source, soundEvent, clipData.instanceLifetime);
        }

        return source;
    }

    /// <summary>
    /// Works like PlaySpecificClipAtPosition but always randomizes pitch within the caller's range,
    /// ignoring the entry's useVariation and pitch limits.
    /// </summary>
    public AudioSource PlaySoundWithVariation(SoundEvent soundEvent, Vector3 position,
        float pitchMin = 0.9f, float pitchMax = 1.1f, int clipIndex = -1)
    {
        if (!soundDictionary.ContainsKey(soundEvent))
        {
            Debug.LogWarning($"No sound clip found for: {soundEvent}");
            return null;
        }

        SoundClip clipData = soundDictionary[soundEvent];
        if (clipData.clips == null || clipData.clips.Count == 0)
        {
            Debug.LogWarning($"No audio clips assigned for: {soundEvent}");
            return null;
        }

        AudioSource source = GetAudioSourceFromPool(soundEvent);
        if (source == null) return null;

        AudioClip clipToPlay;
        if (clipIndex >= 0 && clipIndex < clipData.clips.Count)
        {
            clipToPlay = clipData.clips[clipIndex];
        }
        else if (clipData.randomFromList)
        {
            clipToPlay = clipData.clips[Random.Range(0, clipData.clips.Count)];
        }
        else
        {
            clipToPlay = clipData.clips[0];
        }

        source.clip = clipToPlay;
        source.transform.position = position;
        source.gameObject.SetActive(true);

        source.pitch = Random.Range(pitchMin, pitchMax);
        source.Play();

        if (!clipData.loop)
        {
            SetupReturnToPool(source, soundEvent, clipData.instanceLifetime);
        }

        return source;
    }

    /// <summary>
    /// The clip comes from the caller's list, while the pool, volume, loop flag and lifetime come
    /// from the event's entry.
    /// </summary>
    public AudioSource PlayRandomFromCustomList(SoundEvent soundEvent, Vector3 position, List<AudioClip> customClips)
    {
        if (customClips == null || customClips.Count == 0)
        {
            Debug.LogWarning("Custom clips list is empty!");
            return null;
        }

        if (!soundDictionary.ContainsKey(soundEvent))
        {
            Debug.LogWarning($"No sound clip found for: {soundEvent}");
            return null;
        }

        AudioSource source = GetAudioSourceFromPool(soundEvent);
        if (source == null) return null;

        AudioClip randomClip = customClips[Random.Range(0, customClips.Count)];
        source.clip = randomClip;
        source.transform.position = position;
        source.gameObject.SetActive(true);
        source.Play();

        // A custom clip that belongs to no event sends its source back to this event's pool when
        // it returns.
        SoundClip clipData = soundDictionary[soundEvent];
        if (!clipData.loop)
        {
            SetupReturnToPool(source, soundEvent, clipData.instanceLifetime);
        }

        return source;
    }

    /// <summary>
    /// Picks uniformly whatever randomFromList says and plays nothing.
    /// </summary>
    public AudioClip GetRandomClip(SoundEvent soundEvent)
    {
        if (!soundDictionary.ContainsKey(soundEvent))
        {
            Debug.LogWarning($"No sound clip found for: {soundEvent}");
            return null;
        }

        SoundClip clipData = soundDictionary[soundEvent];
        if (clipData.clips == null || clipData.clips.Count == 0)
            return null;

        return clipData.clips[Random.Range(0, clipData.clips.Count)];
    }

    /// <summary>
    /// Returns null for an unknown event, an empty list, or an index at or past the end of the
    /// list.
    /// </summary>
    public AudioClip GetClip(SoundEvent soundEvent, int index = 0)
    {
        if (!soundDictionary.ContainsKey(soundEvent))
        {
            Debug.LogWarning($"No sound clip found for: {soundEvent}");
            return null;
        }

        SoundClip clipData = soundDictionary[soundEvent];
        if (clipData.clips == null || clipData.clips.Count == 0 || index >= clipData.clips.Count)
            return null;

        return clipData.clips[index];
    }

    /// <summary>
    /// Acts only on a playing source: it cancels any pending return and puts the source back in a
    /// queue at once.
    /// </summary>
    public void StopSound(AudioSource source)
    {
        if (source != null && source.isPlaying)
        {
            source.Stop();
            if (returnToPoolCoroutines.ContainsKey(source))
            {
                StopCoroutine(returnToPoolCoroutines[source]);
                returnToPoolCoroutines.Remove(source);
            }
            ReturnAudioSourceToPool(source);
        }
    }

    /// <summary>
    /// Matches sources by clip, so any playing source whose clip is in this event's list is
    /// stopped, whichever queue it came from.
    /// </summary>
    public void StopAllInstances(SoundEvent soundEvent)
    {
        if (!soundDictionary.ContainsKey(soundEvent))
            return;

        HashSet<AudioClip> soundClips = new HashSet<AudioClip>(soundDictionary[soundEvent].clips);

        foreach (Transform child in audioSourcePool)
        {
            AudioSource source = child.GetComponent<AudioSource>();
            if (source != null && source.isPlaying && soundClips.Contains(source.clip))
            {
                StopSound(source);
            }
        }
    }

    /// <summary>
    /// Order: reuse a queued source, else create one while fewer than maxInstances of the event are
    /// playing, else stop the playing source of this event nearest its end and reuse it. Null only
    /// when the queue is empty, the cap is reached and none of the event's clips are playing.
    /// </summary>
    private AudioSource GetAudioSourceFromPool(SoundEvent soundEvent)
    {
        Queue<AudioSource> pool = soundPools[soundEvent];

        if (pool.Count > 0)
        {
            return pool.Dequeue();
        }

        SoundClip clipData = soundDictionary[soundEvent];
        if (CountActiveInstances(soundEvent) < clipData.maxInstances)
        {
            return CreateAudioSource(clipData);
        }

        AudioSource oldestSource = FindOldestFinishedInstance(soundEvent);
        if (oldestSource != null)
        {
            StopSound(oldestSource);
            // StopSound has queued the stopped source, so this queue is read again; the stopped
            // source itself is used when this queue is still empty.
            return pool.Count > 0 ? pool.Dequeue() : oldestSource;
        }

        return null;
    }

    /// <summary>
    /// Resets clip and pitch and deactivates the source, then queues it on the first event, in
    /// dictionary order, whose clips include the clip it played; a clip found in no list leaves it
    /// unqueued.
    /// </summary>
    private void ReturnAudioSourceToPool(AudioSource source)
    {
        if (source == null) return;

        AudioClip playedClip = source.clip;
        source.Stop();
        source.clip = null;
        source.pitch = 1f;
        source.gameObject.SetActive(false);

        foreach (var pool in soundPools)
        {
            if (soundDictionary[pool.Key].clips.Contains(playedClip))
            {
                pool.Value.Enqueue(source);
                return;
            }
        }
    }

    /// <summary>
    /// Replaying a source cancels its earlier timer, so only the latest play returns it.
    /// </summary>
    private void SetupReturnToPool(AudioSource source, SoundEvent soundEvent, float delay)
    {
        if (returnToPoolCoroutines.ContainsKey(source))
        {
            StopCoroutine(returnToPoolCoroutines[source]);
        }

        Coroutine coroutine = StartCoroutine(ReturnToPoolAfterDelay(source, soundEvent, delay));
        returnToPoolCoroutines[source] = coroutine;
    }

    private System.Collections.IEnumerator ReturnToPoolAfterDelay(AudioSource source, SoundEvent soundEvent, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (source != null && source.isPlaying)
        {
            // The total wait is the longer of delay and the clip's playing time at its pitch. For
            // example, a 3.5 s clip at pitch 1 with a 2 s lifetime waits 2 s and then 1.5 s more,
            // while a 1 s clip just waits 2 s.
            yield return new WaitForSeconds(source.clip.length / source.pitch - delay);
        }

        if (source != null)
        {
            // A clip of no event, as from a custom list, cannot lead back to a pool, so the source
            // is queued to the event it was played for.
            bool customClip = source.clip != null && GetSoundClipForAudioSource(source) == null;
            ReturnAudioSourceToPool(source);
            if (customClip)
            {
                soundPools[soundEvent].Enqueue(source);
            }
            returnToPoolCoroutines.Remove(source);
        }
    }

    /// <summary>
    /// Counts playing sources under the pool whose clip belongs to this event, wherever they were
    /// dequeued from.
    /// </summary>
    private int CountActiveInstances(SoundEvent soundEvent)
    {
        int count = 0;
        HashSet<AudioClip> soundClips = new HashSet<AudioClip>(soundDictionary[soundEvent].clips);

        foreach (Transform child in audioSourcePool)
        {
            AudioSource source = child.GetComponent<AudioSource>();
            if (source != null && source.isPlaying && soundClips.Contains(source.clip))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Picks the playing source of this event with the least clip time left, clip length minus play
    /// position, without regard to pitch.
    /// </summary>
    private AudioSource FindOldestFinishedInstance(SoundEvent soundEvent)
    {
        HashSet<AudioClip> soundClips = new HashSet<AudioClip>(soundDictionary[soundEvent].clips);
        AudioSource oldestSource = null;
        float shortestRemainingTime = float.MaxValue;

        foreach (Transform child in audioSourcePool)
        {
            AudioSource source = child.GetComponent<AudioSource>();
            if (source != null && soundClips.Contains(source.clip) && source.isPlaying)
            {
                float remainingTime = source.clip.length - source.time;
                if (remainingTime < shortestRemainingTime)
                {
                    shortestRemainingTime = remainingTime;
                    oldestSource = source;
                }
            }
        }

        return oldestSource;
    }

    /// <summary>
    /// Returns the first entry in dictionary order whose clips include the source's clip, or null
    /// for a clip that belongs to no entry.
    /// </summary>
    private SoundClip GetSoundClipForAudioSource(AudioSource source)
    {
        foreach (var kvp in soundDictionary)
        {
            if (kvp.Value.clips.Contains(source.clip))
            {
                return kvp.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Each frame, an active source that has stopped playing and whose clip belongs to a
    /// non-looping event is returned to a queue, which can happen before its timer fires.
    /// </summary>
    void Update()
    {
        foreach (Transform child in audioSourcePool)
        {
            if (child.gameObject.activeSelf)
            {
                AudioSource source = child.GetComponent<AudioSource>();
                if (source != null && !source.isPlaying)
                {
                    SoundClip clipData = GetSoundClipForAudioSource(source);
                    if (clipData != null && !clipData.loop)
                    {
                        ReturnAudioSourceToPool(source);
                    }
                }
            }
        }
    }
}
