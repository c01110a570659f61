/*
 * Holds the lane-to-input bindings for every play side and picks the active set from the config's
 * play side. A static table gives the defaults: for each PlaySide a list of LaneKeyMap, one per
 * controller, each mapping a lane to its LaneKeyDefinition entries. On Start the script finds the
 * scene's ConfigScript, lets KeyConfigIO fill the definitions, then subscribes to the play side so
 * that laneKeyMap follows it. laneKeyMap stays null until the first play side value arrives.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class KeyConfigScript : MonoBehaviour
{
    /// <summary>
    /// Found in Start and used only to follow the play side.
    /// </summary>
    private ConfigScript configScript;
    /// <summary>
    /// Default bindings. KEY1 to KEY7 take integer keys 0 to 6, which LaneKeyDefinition.ToString
    /// treats as joystick buttons, so KEY3 with key 2 on joystickIndex 0 shows as C1:BUTTON3.
    /// SCRATCH1 and SCRATCH2 use the two directions of the X axis. _1P and _2P have a single
    /// controller map, and DP has two, the second on joystickIndex 1. Fields left out of an
    /// initializer keep their defaults, so joystickIndex is 0 in every single map.
    /// </summary>
    private static readonly Dictionary<PlaySide, List<LaneKeyMap>> DEFAULT_LANE_KEY_MAPS =
        new Dictionary<PlaySide, List<LaneKeyMap>>
        {
            {
                PlaySide._1P, new List<LaneKeyMap>
                {
                    new LaneKeyMap
                    {
                        {Lane.KEY1, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 0}}},
                        {Lane.KEY2, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 1}}},
                        {Lane.KEY3, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 2}}},
                        {Lane.KEY4, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 3}}},
                        {Lane.KEY5, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 4}}},
                        {Lane.KEY6, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 5}}},
                        {Lane.KEY7, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 6}}},
                        {
                            // On _1P the X axis in its UP direction drives SCRATCH1 and DOWN
                            // drives SCRATCH2.
                            Lane.SCRATCH1,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.UP}}
                            }
                        },
                        {
                            // X DOWN here shows as C1:X-AXIS-, because ToString turns DOWN into a
                            // minus sign.
                            Lane.SCRATCH2,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.DOWN}}
                            }
                        }
                    }
                }
            },
            {
                PlaySide._2P,
                new List<LaneKeyMap>
                {
                    new LaneKeyMap
                    {
                        {Lane.KEY1, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 0}}},
                        {Lane.KEY2, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 1}}},
                        {Lane.KEY3, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 2}}},
                        {Lane.KEY4, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 3}}},
                        {Lane.KEY5, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 4}}},
                        {Lane.KEY6, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 5}}},
                        {Lane.KEY7, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 6}}},
                        {
                            // _2P swaps the scratch directions relative to _1P, so X DOWN
                            // drives SCRATCH1.
                            Lane.SCRATCH1,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.DOWN}}
                            }
                        },
                        {
                            // The opposite of _1P: X UP, shown as C1:X-AXIS+.
                            Lane.SCRATCH2,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.UP}}
                            }
                        }
                    }
                }
            },
            {
                PlaySide.DP,
                new List<LaneKeyMap>
                {
                    new LaneKeyMap
                    {
                        {Lane.KEY1, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 0}}},
                        {Lane.KEY2, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 1}}},
                        {Lane.KEY3, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 2}}},
                        {Lane.KEY4, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 3}}},
                        {Lane.KEY5, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 4}}},
                        {Lane.KEY6, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 5}}},
                        {Lane.KEY7, new List<LaneKeyDefinition> {new LaneKeyDefinition {key = 6}}},
                        {
                            // The first controller of DP uses the same directions as _1P.
                            Lane.SCRATCH1,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.UP}}
                            }
                        },
                        {
                            // Same as _1P SCRATCH2: X DOWN on the first controller.
                            Lane.SCRATCH2,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.DOWN}}
                            }
                        }
                    },
                    new LaneKeyMap
                    {
                        {Lane.KEY1, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 0}}},
                        {Lane.KEY2, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 1}}},
                        {Lane.KEY3, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 2}}},
                        {Lane.KEY4, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 3}}},
                        {Lane.KEY5, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 4}}},
                        {Lane.KEY6, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 5}}},
                        {Lane.KEY7, new List<LaneKeyDefinition> {new LaneKeyDefinition {joystickIndex = 1, key = 6}}},
                        {
                            Lane.SCRATCH1,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {
                                        // Index 1 makes this the second controller, which ToString
                                        // labels C2. Its scratch directions follow _2P, so
                                        // SCRATCH1 here shows as C2:X-AXIS-.
                                        joystickIndex = 1,
                                        key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.DOWN}
                                    }
                            }
                        },
                        {
                            Lane.SCRATCH2,
                            new List<LaneKeyDefinition>
                            {
                                new LaneKeyDefinition
                                    {
                                        // SCRATCH2 on the second controller is X UP, shown as
                                        // C2:X-AXIS+.
                                        joystickIndex = 1,
                                        key = new JoyStickAxisWithDirection {axis = JoyStickAxis.X, direction = JoyStickAxisDirection.UP}
                                    }
                            }
                        }
                    }
                }
            }
        };

    /// <summary>
    /// Initialized with the static table itself rather than a new dictionary. Every instance and
    /// DEFAULT_LANE_KEY_MAPS therefore refer to one object, and a change to its entries is seen
    /// through all of them. KeyConfigConverter.ToJson serializes this property.
    /// </summary>
    public Dictionary<PlaySide, List<LaneKeyMap>> laneKeyMapDefs { get; } = DEFAULT_LANE_KEY_MAPS;
    /// <summary>
    /// The maps for the current play side: with the default table, one element for _1P or _2P and
    /// two for DP. It is set by the subscription in Start.
    /// </summary>
    public List<LaneKeyMap> laneKeyMap { get; set; }

    private void Start()
    {
        // FindObjectOfType returns null when no active ConfigScript is loaded, and the
        // subscription below would then throw a NullReferenceException.
        configScript = FindObjectOfType<ConfigScript>();
        // Runs before the subscription, so the first lookup of laneKeyMapDefs already sees
        // whatever KeyConfigIO puts there.
        KeyConfigIO.Populate(this);
        // Each play side value replaces laneKeyMap with that side's list, the same list object
        // stored in the dictionary. A value missing from laneKeyMapDefs makes the indexer throw
        // KeyNotFoundException.
        configScript.playSide.Subscribe(playSide => { laneKeyMap = laneKeyMapDefs[playSide]; });
    }
}
