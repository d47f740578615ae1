/*
 * Checks SimpleSoundManager's per-event pools: clip choice, a cap on sources playing at once,
 * return of finished one-shots and reuse of sources when custom clips are played. Each test starts
 * a fresh level first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
    [Fact]
    public void EachEventPlaysItsOwnClipFromItsPoolCappedPerEvent()
    {
        Play.Level();
        SimpleSoundManager sound = SimpleSoundManager.Instance;
        AudioSource source = sound.PlaySound(SoundEvent.RewardGiven);
        Assert.Equal("RewardGiven", source.clip.name);
        // A spatialBlend of 0 makes the source fully 2D.
        Assert.Equal(0f, source.spatialBlend);

        for (int i = 0; i < 15; i++)
        {
            sound.PlaySound(SoundEvent.RewardGiven);
        }
        // Sixteen plays of one event must leave only 10 sources playing.
        Assert.Equal(10, Play.Playing(SoundEvent.RewardGiven));
    }

    [Fact]
    public void OneShotGoesBackToItsPoolAndALoopStaysOutUntilStopped()
    {
        Play.Level();
        SimpleSoundManager sound = SimpleSoundManager.Instance;
        AudioSource shot = sound.PlaySound(SoundEvent.RewardGiven);
        AudioSource loop = sound.PlaySound(SoundEvent.UnitMove);
        Play.Run(1f);
        Assert.False(shot.gameObject.activeSelf);
        Assert.True(loop.isPlaying && loop.gameObject.activeSelf);
        // One of the next two plays must get the finished source back from the pool.
        Assert.Contains(shot, new[] { sound.PlaySound(SoundEvent.RewardGiven), sound.PlaySound(SoundEvent.RewardGiven) });

        Play.Run(3f);
        Assert.True(loop.isPlaying);
        sound.StopSound(loop);
        Assert.False(loop.isPlaying || loop.gameObject.activeSelf);
    }

    [Fact]
    public void CustomClipsGoBackToTheEventsPoolSoRepeatedPlaysMakeNoNewSources()
    {
        Play.Level();
        SimpleSoundManager sound = SimpleSoundManager.Instance;
        // The custom clip is one second long, 44100 samples at 44100 Hz on one channel, so the 3 s
        // wait lets each play finish.
        List<AudioClip> custom = new List<AudioClip> { AudioClip.Create("Custom", 44100, 1, 44100, false) };
        int sources = 0;
        for (int round = 0; round < 2; round++)
        {
            for (int i = 0; i < 25; i++)
            {
                sound.PlayRandomFromCustomList(SoundEvent.RewardGiven, Vector3.zero, custom);
            }
            Play.Run(3f);
            // The source count, inactive ones included, is taken after the first round only; the
            // second round must reuse those sources and leave it unchanged.
            sources = round == 0 ? Object.FindObjectsOfType<AudioSource>(true).Length : sources;
        }
        Assert.Equal(sources, Object.FindObjectsOfType<AudioSource>(true).Length);
    }
}
