using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Holds the built-in lane bindings for every play side and keeps laneKeyMap pointed at the list
/// for the side chosen in ConfigScript.
/// </summary>
public class KeyConfigScript : MonoBehaviour {
    private ConfigScript configScript;

    /// <summary>
    /// Each side maps to one LaneKeyMap per controller; only _2P_2 has two, the second reading
    /// joystick 1. No default uses a keyboard key.
    /// </summary>
    private static readonly Dictionary<PlaySide, List<LaneKeyMap>> DEFAULT_LANE_KEY_MAPS = new Dictionary<PlaySide, List<LaneKeyMap>> {
        {PlaySide.SINGLE, new List<LaneKeyMap>{
            new LaneKeyMap{
                {
                    Lane.A, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            // Integer keys are button indices, shown one-based by
                            // LaneKeyDefinition.ToString, so 0 reads as BUTTON1.
                            key = 0
                        }
                    }
                },
                {
                    Lane.S, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 1
                        }
                    }
                },
                {
                    Lane.D, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 2
                        }
                    }
                },
                {
                    Lane.F, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 3
                        }
                    }
                },
                {
                    Lane.J, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 4
                        }
                    }
                },
                {
                    Lane.K, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 5
                        }
                    }
                },
                {
                    // Buttons 0 to 6 cover the seven lanes A to L in order on every side.
                    Lane.L, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 6
                        }
                    }
                },
                {
                    // On SINGLE the X axis moving UP drives SCRATCH_1.
                    Lane.SCRATCH_1, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.UP
                            }
                        }
                    }
                },
                {
                    // The opposite X direction drives SCRATCH_2, so one axis feeds both scratch
                    // lanes.
                    Lane.SCRATCH_2, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.DOWN
                            }
                        }
                    }
                },
            }
        }},
        {PlaySide._2P, new List<LaneKeyMap>{
            new LaneKeyMap{
                {
                    // _2P binds the same buttons as SINGLE; only the scratch directions differ.
                    Lane.A, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 0
                        }
                    }
                },
                {
                    Lane.S, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 1
                        }
                    }
                },
                {
                    Lane.D, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 2
                        }
                    }
                },
                {
                    Lane.F, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 3
                        }
                    }
                },
                {
                    Lane.J, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 4
                        }
                    }
                },
                {
                    Lane.K, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 5
                        }
                    }
                },
                {
                    Lane.L, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 6
                        }
                    }
                },
                {
                    // _2P swaps the directions relative to SINGLE: X DOWN drives SCRATCH_1.
                    Lane.SCRATCH_1, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.DOWN
                            }
                        }
                    }
                },
                {
                    // X UP drives SCRATCH_2 on this side.
                    Lane.SCRATCH_2, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.UP
                            }
                        }
                    }
                }
            }
        }},
        {PlaySide._2P_2, new List<LaneKeyMap>{
            new LaneKeyMap{
                {
                    // _2P_2 starts with the first controller, with joystickIndex left at its
                    // default 0.
                    Lane.A, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 0
                        }
                    }
                },
                {
                    Lane.S, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 1
                        }
                    }
                },
                {
                    Lane.D, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 2
                        }
                    }
                },
                {
                    Lane.F, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 3
                        }
                    }
                },
                {
                    Lane.J, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 4
                        }
                    }
                },
                {
                    Lane.K, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 5
                        }
                    }
                },
                {
                    Lane.L, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = 6
                        }
                    }
                },
                {
                    // The first controller of _2P_2 keeps the SINGLE directions.
                    Lane.SCRATCH_1, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.UP
                            }
                        }
                    }
                },
                {
                    Lane.SCRATCH_2, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.DOWN
                            }
                        }
                    }
                }
            },
            new LaneKeyMap{
                {
                    Lane.A, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            // Every definition of the second controller carries joystickIndex 1.
                            // Equals compares the index for non-keyboard inputs, so these never
                            // equal the first controller's buttons.
                            joystickIndex = 1,
                            key = 0
                        }
                    }
                },
                {
                    Lane.S, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 1
                        }
                    }
                },
                {
                    Lane.D, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 2
                        }
                    }
                },
                {
                    Lane.F, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 3
                        }
                    }
                },
                {
                    Lane.J, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 4
                        }
                    }
                },
                {
                    Lane.K, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 5
                        }
                    }
                },
                {
                    Lane.L, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            joystickIndex = 1,
                            key = 6
                        }
                    }
                },
                {
                    Lane.SCRATCH_1, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            // The second controller uses the _2P directions: X DOWN drives
                            // SCRATCH_1.
                            joystickIndex = 1,
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.DOWN
                            }
                        }
                    }
                },
                {
                    Lane.SCRATCH_2, new List<LaneKeyDefinition>{
                        new LaneKeyDefinition {
                            // X UP drives SCRATCH_2 on the second controller.
                            joystickIndex = 1,
                            key = new JoyStickAxisWithDirection {
                                axis = JoyStickAxis.X,
                                direction = JoyStickAxisDirection.UP
                            }
                        }
                    }
                }
            }
        }},
    };

    /// <summary>
    /// Returns the static dictionary itself, not a copy, so anything that edits it changes the
    /// defaults shared by every instance.
    /// </summary>
    public Dictionary<PlaySide, List<LaneKeyMap>> laneKeyMapDefs {
        get { return DEFAULT_LANE_KEY_MAPS; }
    }

    /// <summary>
    /// Holds the same list object stored in laneKeyMapDefs, so edits through either are visible in
    /// both.
    /// </summary>
    public List<LaneKeyMap> laneKeyMap { get; set; }

    /// <summary>
    /// A ConfigScript must exist in the scene, or the subscription below fails on a null reference.
    /// </summary>
    void Start() {
        // config
        configScript = FindObjectOfType<ConfigScript>();

        // config
        KeyConfigIO.Populate(this);

        // Subscribing after loading means the first lookup reads the populated maps.
        configScript.playSide
            .Subscribe(playSide => {
                // Every PlaySide value must be a key of laneKeyMapDefs; a missing side makes the
                // indexer throw KeyNotFoundException.
                laneKeyMap = laneKeyMapDefs[playSide];
            });

    }
}
