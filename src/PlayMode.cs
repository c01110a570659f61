/// <summary>
/// Two play modes, SP and DP. PlaySide has its own separate DP member beside _1P and _2P.
/// </summary>
public enum PlayMode
{
    SP,
    DP
}

public enum PlaySide
{
    _1P,
    _2P,
    DP
}
