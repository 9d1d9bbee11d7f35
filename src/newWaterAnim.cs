/*
 * Animates water by loading 64 frames and cycling the renderer's texture through them at a
 * timer-driven rate.
 */
using UnityEngine;

public class newWaterAnim: MonoBehaviour {

	public Texture texture;

	public int fps;
	public Texture2D[] Textures = new Texture2D[64];
	int counter = 0;

	void Init(){

		for (int i = 0; i < 64; i++) {
			// Pads the frame number to four digits: i = 0 loads frame_0001, i = 9 loads
			// frame_0010, and so on up to frame_0064.
			if (i < 9)
				Textures[i] = (Texture2D) Resources.Load ("Water/frame_000" + (i + 1).ToString ());
			else
				Textures[i] = (Texture2D) Resources.Load ("Water/frame_00" + (i + 1).ToString ());
		}

		fps = 12;

	}

	void Start () {

		renderer.sharedMaterial.mainTexture = (Texture2D) Resources.Load ("Water/frame_0001");
		Init ();
		float perFrame = 1.0f/fps;
		InvokeRepeating("Increment", 0f, perFrame);
	}

	void Increment () {

		counter ++;

		if (counter == Textures.Length) {
			counter = 0;
		}

	}

	void Update () {

		renderer.material.mainTexture = Textures [counter];

	}

}
