/*
 * On the first trigger entry by a collider carrying PlayerInventory, runs each timed action in
 * order. Each delay counts from the previous action, and the triggered flag keeps later entries
 * from restarting the sequence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ZenFulcrum.EmbeddedBrowser {
	public class ActionTimer : MonoBehaviour {
		[System.Serializable]
		public class TimedAction {
			public float delay;
			public UnityEvent action;
		}
		public TimedAction[] thingsToDo;


		bool triggered = false;
		public void OnTriggerEnter(Collider other) {
			if (triggered) return;
			if (!other.GetComponent<PlayerInventory>()) return;

			triggered = true;
			StartCoroutine(DoThings());
		}

		IEnumerator DoThings() {
			for (int idx = 0; idx < thingsToDo.Length; idx++) {
				yield return new WaitForSeconds(thingsToDo[idx].delay);

				thingsToDo[idx].action.Invoke();
			}
		}

	}
}
