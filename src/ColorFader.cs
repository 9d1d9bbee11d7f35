/*
 * Fades a renderer's shader colour between firstColor and secondColor: t climbs toward 1 while
 * visibleObj is set and falls toward 0 otherwise. With pulsate, visibleObj flips at each end.
 * Without it, the object is destroyed once t is back at 0.
 */
using UnityEngine;

public class ColorFader : MonoBehaviour {
	
	public Color firstColor = Color.clear;
	public Color secondColor = Color.white;
	public bool visibleObj = false;
	private float speedMultiplier = 2;
	public string shaderColorName = "_Color";
	public bool destroyWhenDone = true;
	public Tile myTile;
	
	public float speedVariance = 0;
	
	public bool pulsate = false;
	
	private float t = 0;
	
	public bool IsDone{
		get{
			return isDone;
		}
	}
	private bool isDone = false;
	
	private float lastSpeedVariance = 0;
	
	void Start () {
		renderer.material.color = Color.clear;
	}
	
	void Update () {
		if(!isDone){
			if(t == 0 && visibleObj){
				lastSpeedVariance = 1 + Random.Range(-speedVariance,speedVariance);
			}
			
			// At speedMultiplier 2 and a variance factor of 1, a full sweep from 0 to 1 takes half
			// a second; a speedVariance of 0.5 gives each fade-in a factor anywhere from 0.5 to
			// 1.5.
			t += (visibleObj ? 1 : -1) * Time.deltaTime * speedMultiplier * lastSpeedVariance;
			t = Mathf.Clamp01(t);
			if(t == 1 && pulsate){
				visibleObj = false;
			}
			else if(t == 0){
				if(pulsate){
					visibleObj = true;
				}
				else{
					Destroy(gameObject);
					isDone = true;
				}
			}
			else{
				float tHolder = Easing.Sinusoidal.easeIn(t);
				renderer.material.SetColor(shaderColorName,Color.Lerp(firstColor,secondColor,tHolder));
			}
		}		
	}
}
