/*
 * Ruin holds a ruin's array coordinates and monster flag; GetParametersFromString reads both from
 * text split on '+', vector first, boolean second.
 */
using UnityEngine;

public class Ruin : MonoBehaviour {

	public Vector3 ruinArrayCoordinates { get; set; }
	public bool isMonster { get; set; }

	public static void GetParametersFromString (string input, out Vector3 ruinArrayCoordinates, out bool isMonster) {
		string[] strings = input.Split (new char[] {'+'});

		ruinArrayCoordinates = SaveAndLoad.ConvertStringToVector3 (strings [0]);
		isMonster = SaveAndLoad.ConvertStringToBoolean (strings [1]);
	}

}
