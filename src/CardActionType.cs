/// <summary>
/// The order a card gives to the unit it is dropped on.
/// </summary>
public enum CardActionType
{
    None,
    Move,
    Attack,
    HradAttack
}
