/// <summary>
/// What a RewardObject buys with sacrifice points.
/// </summary>
public enum RewardCategory
{
    Soldier,
    Card,
    Health
}
