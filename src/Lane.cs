/// <summary>
/// Nine input lanes, listed as seven keys and then two scratch lanes.
/// </summary>
public enum Lane
{
    KEY1,
    KEY2,
    KEY3,
    KEY4,
    KEY5,
    KEY6,
    KEY7,
    SCRATCH1,
    SCRATCH2
}
