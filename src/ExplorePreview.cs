/*
 * Fades its object's material between transparent and a fixed grey, with visibleObj choosing the
 * direction each frame. After fading fully out, the object destroys itself and IsDone becomes
 * true.
 */
using UnityEngine;

public class ExplorePreview : MonoBehaviour {
	public bool IsDone {
		get {
			return isDone;
		}
	}

	public bool visibleObj = true;
	public Tile myTile = null;

	private float t = 0;
	private bool isDone = false;
	
	// Use this for initialization
	void Start () {
		renderer.material.color = Color.clear;
	}
	
	// Update is called once per frame
	void Update () {
		if(!isDone) {
			// t moves 2 per second, so a full fade takes half a second. While visible it rests at
			// 1 and never finishes.
			t += (visibleObj ? 1 : -1) * Time.deltaTime * 2;
			t = Mathf.Clamp01(t);
			if(t == 0) {
				Destroy(gameObject);
				isDone = true;
			}
			else {
				// Change alpha percent
				float alphaPercent = Easing.Sinusoidal.easeIn(t);
				renderer.material.SetColor("_Color", Color.Lerp(Color.clear, new Color(0.48235294f, 0.48235294f, 0.48235294f, 0.6392157f), alphaPercent));
			}
		}
	}
}
