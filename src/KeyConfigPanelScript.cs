/*
 * Lets the player rebind lane keys by focusing an input field and pressing a key. Each frame, a
 * captured key is written into the focused field's slot of keyConfigScript.laneKeyMap. The map is
 * then saved through KeyConfigIO and every field is redrawn. SetPanelActive shows the panels for
 * the current play side and rebuilds inputLaneMap, which Update needs to turn the focused field
 * into a side, lane and slot. Panels and fields are found by the GameObject names
 * "KeyDefinitions", "KeyDefinition" and "KeyConfigInput", and are paired by position with the
 * lanes of laneKeyMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class KeyConfigPanelScript : MonoBehaviour
{
  protected ConfigScript configScript;
  protected KeyConfigScript keyConfigScript;
  protected KeyInputScript keyInputScript;
  /// <summary>
  /// Maps each input field to its laneKeyMap index, its lane and its slot within that lane;
  /// SetPanelActive fills it.
  /// </summary>
  Dictionary<InputField, (int, Lane, int)> inputLaneMap = new Dictionary<InputField, (int, Lane, int)>();
  [SerializeField]
  GameObject leftPanel;
  [SerializeField]
  GameObject rightPanel;

  void Awake()
  {
    configScript = FindObjectOfType<ConfigScript>();
    keyConfigScript = FindObjectOfType<KeyConfigScript>();
    keyInputScript = FindObjectOfType<KeyInputScript>();
  }

  // Start is called before the first frame update
  void Start()
  {
    // Panel visibility and the field map are rebuilt whenever the play side changes.
    configScript.playSide.Subscribe(playSide => { SetPanelActive(); });
  }

  // Update is called once per frame
  void Update()
  {
    if (!Application.isFocused)
    {
      return;
    }

    var definition = keyInputScript.GetInputtedKey();
    if (definition == null)
    {
      return;
    }

    var focusedInput = GetComponentsInChildren<InputField>().FirstOrDefault(t => t.isFocused);
    if (focusedInput == null)
    {
      return;
    }
    // A field that is the second input under the first "KeyDefinition" of the first container maps
    // to (0, that lane, 1).
    var (side, lane, index) = inputLaneMap[focusedInput];
    var definitions = keyConfigScript.laneKeyMap[side][lane];

    // Escape clears the slot instead of being bound, and a slot past the end of the list is left
    // untouched.
    if (keyInputScript.IsInputEscape())
    {
      if (definitions.Count > index)
      {
        definitions[index] = null;
      }
    }
    else if (definitions.All(d => d == null || !d.Equals(definition)))
    {
      // A key already bound in this lane is ignored, so it appears at most once per lane. A slot
      // past the end appends instead: slot 3 of a two-entry list stores the key at index 2.
      if (index < definitions.Count)
      {
        definitions[index] = definition;
      }
      else
      {
        definitions.Add(definition);
      }
    }

    // The map is saved after every captured key, even one that changed nothing.
    KeyConfigIO.Write(keyConfigScript);
    UpdateInput();
  }

  void UpdateInput()
  {
    GetDefinitionPanels()
      .Select((defs, lanesIndex) => (defs, lanesIndex))
      .ToList()
      .ForEach(defsTpl =>
      {
        defsTpl.defs.ForEach(def =>
        {
          GetDefinitionInputs(def.definitionPanel)
            .Select((input, i) => (input, i))
            .ToList()
            .ForEach(inputTpl =>
            {
              // A field is emptied when its slot is missing or null.
              if (inputTpl.i < def.laneKeyDefinitions.Value.Count && def.laneKeyDefinitions.Value[inputTpl.i] != null)
              {
                inputTpl.input.text = def.laneKeyDefinitions.Value[inputTpl.i].ToString();
              }
              else
              {
                inputTpl.input.text = null;
              }
            });
        });
      });
  }

  /// <summary>
  /// Pairs each "KeyDefinitions" container, in hierarchy order, with the laneKeyMap entry at the
  /// same index. Its "KeyDefinition" panels are zipped with that entry's lanes, and Zip stops at
  /// the shorter list.
  /// </summary>
  List<List<(GameObject definitionPanel, KeyValuePair<Lane, List<LaneKeyDefinition>> laneKeyDefinitions)>> GetDefinitionPanels()
  {
    // Only active objects are searched, so containers under a hidden panel are skipped.
    return GetComponentsInChildren<Transform>()
      .Where(t => t.gameObject.name == "KeyDefinitions")
      .Select(t => t.gameObject)
      .ToList()
      .Select((def, lanesIndex) =>
      {
        var definitionPanels = def.GetComponentsInChildren<Transform>()
          .Where(t => t.gameObject.name == "KeyDefinition")
          .Select(t => t.gameObject)
          .ToList();

        var laneKeyDefinitionPairs = new List<KeyValuePair<Lane, List<LaneKeyDefinition>>>(
          keyConfigScript.laneKeyMap[lanesIndex].Select(p => p));

        return definitionPanels
          .Zip(laneKeyDefinitionPairs, (definitionPanel, laneKeyDefinitions) => (definitionPanel, laneKeyDefinitions))
          .ToList();
      })
      .ToList();
  }

  List<InputField> GetDefinitionInputs(GameObject definitionPanel)
  {
    return definitionPanel.GetComponentsInChildren<InputField>()
      .Where(t => t.gameObject.name == "KeyConfigInput")
      .ToList();
  }

  void SetPanelActive()
  {
    // _2P shows only the left panel, the same as _1P.
    switch (configScript.playSide.Value)
    {
      case PlaySide._2P:
        {
          leftPanel.SetActive(true);
          rightPanel.SetActive(false);
          break;
        }
      case PlaySide._1P:
        {
          leftPanel.SetActive(true);
          rightPanel.SetActive(false);
          break;
        }
      case PlaySide.DP:
        {
          leftPanel.SetActive(true);
          rightPanel.SetActive(true);
          break;
        }
    }

    GetDefinitionPanels()
      .Select((defs, lanesIndex) => (defs, lanesIndex))
      .ToList()
      .ForEach(defsTpl =>
      {
        defsTpl.defs.ForEach(def =>
        {
          GetDefinitionInputs(def.definitionPanel)
          .Select((input, i) => (input, i))
          .ToList()
          .ForEach(inputTpl =>
          {
            // Each field is keyed by its container index, its panel's lane and its position within
            // the panel.
            inputLaneMap[inputTpl.input] = (defsTpl.lanesIndex, def.laneKeyDefinitions.Key, inputTpl.i);
          });
        });
      });
  }

  public void OnClose()
  {
    // Deactivating the object runs OnDisable, which clears the stopped flag.
    gameObject.SetActive(false);
  }

  void OnEnable()
  {
    keyInputScript.stopped = true;
    // SetPanelActive runs before UpdateInput, so visibility and inputLaneMap match the play side
    // before the fields are redrawn.
    SetPanelActive();
    UpdateInput();
  }

  void OnDisable()
  {
    keyInputScript.stopped = false;
  }
}
