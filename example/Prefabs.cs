// The start's prefab table: the objects the scripts load from Resources, with the components, children and
// inspector fields that the scripts read. The art is missing, so every mesh is a blank Renderer.
using System;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Fills the engine's prefab table with factories that build each loaded object from empty
	/// GameObjects, giving it the components, child names and inspector fields the scripts read;
	/// every call of a factory builds a new object.
	/// </summary>
	public static class Prefabs
	{
		public static void Register()
		{
			// The tile is scaled to 100 by 100 on x and z, and its five layer children are handed
			// to the Tile fields the scripts read.
			Add("prefabs/tile", () => {
				GameObject go = Make("tile", typeof(Renderer), typeof(BoxCollider));
				Tile tile = go.AddComponent<Tile>();
				go.transform.localScale = new Vector3(100, 1, 100);
				tile.layer1 = Child(go, "layer1", typeof(Renderer));
				tile.layer2 = Child(go, "layer2", typeof(Renderer));
				tile.layer3 = Child(go, "layer3", typeof(Renderer));
				tile.layer4 = Child(go, "layer4", typeof(Renderer));
				tile.layer5 = Child(go, "layer5", typeof(Renderer));
				return go;
			});
			foreach (string unit in new[] { "Swordsman", "Archer", "Cavalry", "Monster_Swordsman", "Monster_Archer", "Monster_Cavalry", "Monster_SuperSwordsman" }) {
				// Each factory captures its own copy of the unit name, so every path builds its
				// own unit rather than the last one in the list.
				string name = unit;
				Add("Prefabs/" + name, () => {
					GameObject go = Make(name);
					// The component type is looked up by the bare prefab name in the assembly that
					// holds Unit, so each name must match a Unit subclass declared outside any
					// namespace; for example, "Monster_Archer" gets the Monster_Archer component.
					Unit u = (Unit)go.AddComponent(typeof(Unit).Assembly.GetType(name));
					u.parentMesh = Child(go, "parentMesh");
					// The mesh, with its Animator, sits under parentMesh, and the single weapon
					// trail sits under the mesh, so the objects are nested as the Unit fields
					// expect.
					u.mesh = Child(u.parentMesh, "mesh", typeof(Renderer), typeof(Animator));
					u.pawn = Child(go, "pawn", typeof(Renderer));
					u.doubleDamageIcon = Child(go, "doubleDamageIcon", typeof(Renderer));
					u.WeaponTrails = new System.Collections.Generic.List<GameObject> { Child(u.mesh, "WeaponTrail", typeof(ParticleSystem)) };
					return go;
				});
			}
			// A unit's bar has ten dots that start hidden; the end zone's bar has one dot that
			// starts shown.
			Add("Prefabs/unitHP", () => Dots("unitHP", 10, false));
			Add("Prefabs/endZoneHP", () => Dots("endZoneHP", 1, true));
			Add("prefabs/city", () => Town("city", typeof(City)));
			Add("prefabs/nest", () => {
				GameObject go = Town("nest", typeof(MonsterNest), typeof(Renderer));
				// Town always adds a child named "Flag", so this lookup finds the nest's own flag.
				go.transform.Find("Flag").gameObject.AddComponent<ColorCycle>();
				return go;
			});
			Add("prefabs/Ruin", () => { GameObject go = Make("Ruin", typeof(Renderer)); go.AddComponent<Ruin>(); return go; });
			Add("prefabs/MonsterRuin", () => { GameObject go = Make("MonsterRuin", typeof(Renderer)); go.AddComponent<Ruin>(); return go; });
			Add("Prefabs/Army", () => {
				GameObject go = Make("Army");
				Child(go, "model1", typeof(Renderer));
				Child(go, "model2", typeof(Renderer));
				go.AddComponent<Army>();
				return go;
			});
			AddBlank("Prefabs/AttackArrow", typeof(Renderer));
			Add("Prefabs/Card", () => { GameObject go = Make("Card", typeof(Renderer), typeof(BoxCollider)); Child(go, "back", typeof(Renderer)); return go; });
			Add("Prefabs/CardPicture", () => Make("CardPicture", typeof(Renderer), typeof(BoxCollider)));
			foreach (string side in new[] { "Combat_Side", "Combat_Side_City", "Combat_Side_Monster" }) {
				string name = side;
				Add("Prefabs/" + name, () => {
					GameObject go = Make(name);
					Child(go, "base", typeof(Renderer));
					Child(go, "Medium Quality", typeof(Renderer));
					Child(go, "High Quality", typeof(Renderer));
					return go;
				});
			}
			foreach (string arrow in new[] { "ArrowArcher", "ArrowArcher2" }) {
				string name = arrow;
				Add("Prefabs/CombatState/" + name, () => {
					GameObject go = Make(name);
					Child(go, "trail", typeof(ParticleSystem));
					Child(go, "arrow", typeof(Renderer));
					return go;
				});
			}
			Add("Prefabs/Meteor", () => {
				GameObject go = Make("Meteor", typeof(ParticleEmitter));
				Child(go, "fire", typeof(ParticleEmitter));
				Child(go, "smoke", typeof(ParticleEmitter));
				Child(go, "rock", typeof(Renderer));
				return go;
			});
			Add("Prefabs/Particles/Combatstate/FlashBangMeteor", () => { GameObject go = Make("FlashBangMeteor", typeof(ParticleEmitter)); Child(go, "flash", typeof(ParticleEmitter)); return go; });
			foreach (string path in new[] { "Prefabs/CombatState/TileIndicator", "prefabs/City_Tower", "Prefabs/UI/menuBackground", "Prefabs/UI/menuBackgroundSD",
				"Prefabs/UI/TileSelector", "Prefabs/TowerBorders", "Prefabs/Structure" })
				AddBlank(path, typeof(Renderer));
			Add("prefabs/UI/explorePreviewPlane", () => { GameObject go = Make("explorePreviewPlane", typeof(Renderer)); go.AddComponent<ColorFader>(); return go; });
			foreach (string path in new[] { "Prefabs/Particles/CombatState/EnemyDie", "Prefabs/Particles/CombatState/Paralyzed" })
				AddBlank(path, typeof(ParticleSystem), typeof(Renderer));
		}

		/// <summary>
		/// The factory is stored under the exact path string it is loaded by.
		/// </summary>
		static void Add(string path, Func<GameObject> make) { EngineHost.Prefabs[path] = make; }
		static void AddBlank(string path, params Type[] components)
		{
			// The object is named after the last path segment, so "Prefabs/UI/TileSelector"
			// becomes "TileSelector". A path with no '/' gives LastIndexOf -1 and keeps the whole
			// string.
			string name = path.Substring(path.LastIndexOf('/') + 1);
			Add(path, () => Make(name, components));
		}

		static GameObject Make(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			// Components are added in the order given.
			foreach (Type type in components) go.AddComponent(type);
			return go;
		}

		static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			GameObject go = Make(name, components);
			// The child is parented first, then its local position is zeroed, so it sits at the
			// parent's origin whatever the parent's placement.
			go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
			return go;
		}

		// A bar of HP dots named by their one-based number.
		static GameObject Dots(string name, int count, bool active)
		{
			GameObject go = Make(name);
			// Dots are named "1" up to count; a count of 0 gives an empty bar.
			for (int i = 1; i <= count; i++) {
				GameObject dot = Child(go, i.ToString(), typeof(Renderer));
				dot.SetActive(active);
			}
			return go;
		}

		static GameObject Town(string name, params Type[] components)
		{
			GameObject go = Make(name, components);
			// Towns get Tier_1, Tier_2 and Tier_3, then Flag, all drawn by plain Renderers.
			for (int i = 1; i <= 3; i++) Child(go, "Tier_" + i, typeof(Renderer));
			Child(go, "Flag", typeof(Renderer));
			return go;
		}
	}
}
