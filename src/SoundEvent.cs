/// <summary>
/// The sounds SimpleSoundManager plays; each SoundClip names one.
/// </summary>
public enum SoundEvent
{
    CardDropped,
    Cardhover,
    EnemyDie,
    HealthTileDamaged,
    HealthTileDestroyed,
    ReawardDenied,
    RewardGiven,
    Sacraficed,
    Sacraficing,
    SacrificePointAdded,
    TakeDamage,
    UnitDie,
    UnitMove
}
