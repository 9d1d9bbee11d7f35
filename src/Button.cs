using UnityEngine;
using System.Collections;

public class Button : MonoBehaviour {
	//Drag the effect here (prefab)
	public Transform effectToPlay;

	//Play the effect here in this position (x,y,z)
	public Vector3 effectPos;

	void OnMouseDown() {
		StartCoroutine( PlayEffect() );
	}

	IEnumerator PlayEffect() {
		// Each click starts its own delayed spawn, so rapid clicks give several effects.
		yield return new WaitForSeconds(0.4f);
		Instantiate(effectToPlay, effectPos, Quaternion.identity);
	}
}
