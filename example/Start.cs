// The start: does the engine's part. It builds the scene the scripts find by name, hands the engine the
// prefab table, adds Master, then runs frames and feeds the player's input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Builds the scene, then drives frames and simulated input from text commands and prints what
	/// is on screen.
	/// </summary>
	public static class Start
	{
		/// <summary>
		/// Width and Height size the engine's screen, and Height is also used to flip y in Pixel.
		/// </summary>
		public const int Width = 720, Height = 1280;

		public static void BuildScene(string dataPath)
		{
			// The engine and UI state are reset and the prefab table is registered before any
			// scene object exists.
			EngineHost.Reset();
			UIToolkit.ResetAll();
			EngineHost.SetScreen(Width, Height);
			EngineHost.PersistentDataPath = dataPath;
			Prefabs.Register();

			GameObject mainCamera = new GameObject("Main Camera", typeof(Camera));
			mainCamera.tag = "MainCamera";
			mainCamera.camera.orthographic = true;
			mainCamera.transform.position = new Vector3(0, 0, -500);
			GameObject light = new GameObject("Color Light", typeof(Light));
			light.transform.parent = mainCamera.transform;
			GameObject uiCamera = new GameObject("UICamera", typeof(Camera));
			uiCamera.camera.orthographic = true;
			uiCamera.transform.position = new Vector3(0, 0, -2000);
			new GameObject("LoadingPlane", typeof(Renderer));
			// The "UI" object carries an AudioSource whose clip is loaded from Resources at
			// "Sound/click".
			new GameObject("UI", typeof(AudioSource)).audio.clip = (AudioClip)Resources.Load("Sound/click", typeof(AudioClip));
			// Each font and atlas name gets its own GameObject with a UIToolkit component.
			foreach (string name in new[] { "Font1", "Font2", "Font1b", "Font2b", "Atlas1", "Atlas2", "Atlas3", "Atlas4", "Atlas1b", "Atlas2b" })
				new GameObject(name, typeof(UIToolkit));
			// Master is created last, after the cameras, named objects and prefab table above
			// exist.
			new GameObject("Master", typeof(Master));
		}

		// Runs one command; false once the game has quit.
		public static bool Command(string line, TextWriter output)
		{
			// The line splits at its first space into the command word and the rest. An empty line
			// gives the word "", which does nothing.
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1] : "";
			// For every command except key, the rest is read as invariant-culture numbers, so "tap
			// 100 200" gives n = {100, 200}. A word that is not a number makes float.Parse throw.
			float[] n = words[0] == "key" ? null : rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			switch (words[0]) {
				case "": break;
				case "frames": Frames((int)n[0]); break;
				case "tap": Tap(n[0], n[1]); break;
				case "drag": Drag(n[0], n[1], n[2], n[3]); break;
				// The key name is matched to a KeyCode ignoring case, then two frames run so
				// scripts see the press.
				case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Frames(2); break;
				case "screen": Describe(output); break;
				// One frame runs paused and one resumed, so scripts see both transitions.
				case "pause": EngineHost.Pause(true); Frames(1); EngineHost.Pause(false); Frames(1); break;
				case "quit": EngineHost.Quit(); return false;
				default: output.WriteLine("unknown command: " + line); break;
			}
			output.Flush();
			// Returns false whenever a script requested quit during the frames just run.
			return !EngineHost.QuitRequested;
		}

		static void Frames(int count)
		{
			// The loop stops early once quit is requested, so later frames never run.
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++) EngineHost.RunFrames(1);
		}

		// Screen pixels with the origin at the top left, as the screen listing prints them.
		static Vector2 Pixel(float x, float y) { return new Vector2(x, Height - y); }

		static void Tap(float x, float y)
		{
			// The pointer stays down for one frame, then two frames follow the release.
			EngineHost.SetPointer(Pixel(x, y), true);
			Frames(1);
			EngineHost.SetPointer(Pixel(x, y), false);
			Frames(2);
		}

		static void Drag(float x1, float y1, float x2, float y2)
		{
			const int steps = 10;
			// Eleven pointer positions (i from 0 to 10) are sent, each held down for one frame; a
			// drag from (0,0) to (100,0) moves in 10-pixel steps.
			for (int i = 0; i <= steps; i++) {
				EngineHost.SetPointer(Pixel(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps), true);
				Frames(1);
			}
			EngineHost.SetPointer(Pixel(x2, y2), false);
			Frames(2);
		}

		public static void Describe(TextWriter output)
		{
			// The UI items are listed first, then the cards, then world objects; the final "end of
			// screen" line marks where the listing stops.
			foreach (UIToolkit.ScreenItem item in UIToolkit.DescribeScreen())
				output.WriteLine(item);
			// The cards are 3D objects seen by the deck camera; listed with their rectangle like the UI items.
			Camera deck = CardManager.deckCamera;
			if (deck != null && deck.gameObject.activeInHierarchy)
				foreach (GameObject go in EngineHost.AllObjects.Where(o => o.name.StartsWith("card_"))) {
					// Half the card's x and z scale gives corner offsets, with y negated, so a and
					// b are opposite screen corners. The rectangle's height is a.y minus b.y.
					Vector3 half = new Vector3(go.transform.localScale.x / 2, -go.transform.localScale.z / 2, 0);
					Vector3 a = deck.WorldToScreenPoint(go.transform.position - half), b = deck.WorldToScreenPoint(go.transform.position + half);
					// A card is printed only when its rectangle overlaps the screen; its name
					// loses the "card_" prefix.
					if (b.x > 0 && a.x < Screen.width && a.y > 0 && b.y < Screen.height)
						output.WriteLine(string.Format(CultureInfo.InvariantCulture, "card {0} ({1:0},{2:0} {3:0}x{4:0})", go.name.Substring(5), a.x, Screen.height - a.y, b.x - a.x, a.y - b.y));
				}
			Camera camera = Camera.main;
			foreach (GameObject go in EngineHost.AllObjects) {
				string what = WorldLabel(go);
				// Objects with no label are skipped, and so is everything when there is no main
				// camera.
				if (what == null || camera == null) continue;
				Vector3 p = camera.WorldToScreenPoint(go.transform.position);
				if (p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height) continue;
				output.WriteLine(string.Format(CultureInfo.InvariantCulture, "world {0} at ({1:0},{2:0})", what, p.x, Screen.height - p.y));
			}
			output.WriteLine("end of screen");
		}

		static string WorldLabel(GameObject go)
		{
			// The first matching check decides the label, in this order: tile, nest, city, army,
			// unit, base, HP bar.
			Tile tile = go.GetComponent<Tile>();
			if (tile != null) return "tile " + tile.currentType + (tile.explored ? "" : " unexplored");
			MonsterNest nest = go.GetComponent<MonsterNest>();
			if (nest != null) return "nest";
			City city = go.GetComponent<City>();
			if (city != null) return "city " + city.cityName;
			// An army counts as hidden when its first child, model1, is inactive.
			if (go.GetComponent<Army>() != null) return "army" + (go.transform.GetChild(0).gameObject.activeSelf ? "" : " hidden");
			Unit unit = go.GetComponent<Unit>();
			if (unit != null) return "unit " + unit.GetType().Name + " hp " + unit.hitPoints + (unit.playerUnit ? " player" : " enemy");
			// the battle's bases, and their bars of hit point dots (a lost point is a black dot)
			if (go.name == "baseLeft" || go.name == "baseRight") return go.name == "baseLeft" ? "base player" : "base enemy";
			if (go.name.StartsWith("endZoneHP"))
				return "end zone hp " + go.transform.Cast<Transform>().Count(d => d.gameObject.activeSelf && d.renderer.sharedMaterial.name != "HP_Black_Material");
			return null;
		}
	}
}
