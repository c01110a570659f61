/*
 * Maps each lane to the list of input bindings that trigger it.
 */
using System.Collections.Generic;

public class LaneKeyMap : Dictionary<Lane, List<LaneKeyDefinition>>
{
    public LaneKeyMap()
    {
    }
}
