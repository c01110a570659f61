/*
 * Lists every value of the Lane enum and tells whether a lane is one of the two scratch lanes.
 */
using System.Collections.Generic;
using System.Linq;

public class AvailableLane
{
	public static readonly List<Lane> LANES = System.Enum.GetValues(typeof(Lane)).Cast<Lane>().ToList();

	public static bool IsScratch(Lane lane)
	{
		return lane == Lane.SCRATCH1 || lane == Lane.SCRATCH2;
	}
}
