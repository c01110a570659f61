/*
 * Registers itself as the browser's new-window handler, so each page request for a new window
 * spawns a physics sphere carrying its own 110×110 Browser at spawnPosition. The sphere is scaled
 * to size.
 */
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser {

	
	[RequireComponent(typeof(Browser))]
	public class BallBrowserSpawner : MonoBehaviour, INewWindowHandler {
		public Transform spawnPosition;
		public float size;

		public void Start() {
			var browser = GetComponent<Browser>();

			browser.SetNewWindowHandler(Browser.NewWindowAction.NewBrowser, this);
		}

		public Browser CreateBrowser(Browser parent) {
			var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			ball.AddComponent<Rigidbody>();
			ball.transform.localScale = new Vector3(size, size, size);
			// Vector3.one times one random value shifts all three axes by the same amount, up to
			// 0.01.
			ball.transform.position = spawnPosition.position + Vector3.one * Random.value*0.01f;

			var child = ball.AddComponent<Browser>();
			// No UI handler is attached to the child browser.
			child.UIHandler = null;
			child.Resize(110, 110);

			return child;
		}
	}
}
