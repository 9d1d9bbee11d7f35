/*
 * Keeps one army of monster units on a map tile and its floating unit-count label. Init stores the
 * tile, city and unit list, adds randomly typed extra units, then creates the label. MakeVisible
 * and UpdateLabel keep the army's first two child objects and the label in step with tile
 * exploration and the card manager's mode. Destroy removes the label before the game object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Army : MonoBehaviour
{
	public int WaitTurnsBeforeMove
	{
		get;
		set;
	}
	
	public Tile currentTile
	{
		get;
		set;
	}
	
	public Tile targetTile
	{
		get;
		set;
	}
	
	public City baseCity
	{
		get;
		set;
	}
	
	public List<UnitOutOfCombat> monsters
	{
		get;
		set;
	}
	
	public float moveProgress
	{
		get;
		set;
	}
	
	public UITextInstance label;
	
	/// <summary>
	/// Last value given to MakeVisible; UpdateLabel reads it so a hidden army keeps its label
	/// hidden in every mode.
	/// </summary>
	private bool visible;
	
	public void Init(City baseCity, Tile currentTile, List<UnitOutOfCombat> monsters, int extraUnits)
	{
		this.currentTile = currentTile;
		this.baseCity = baseCity;
		if (monsters == null)
		{
			monsters = new List<UnitOutOfCombat>();
		}
		this.monsters = monsters;
		// Must run after this.monsters is assigned, since it appends to that list, and before the
		// label is made so the count includes the extra units.
		this.AddRandomUnit(extraUnits);
		
		float num = 0.65f;
		// More than 9 units means a two-digit count, so the label scale drops from 0.65 to 0.55.
		if (monsters.Count > 9)
		{
			num = 0.55f;
		}
		
		this.label = Master.FONT1b.addTextInstance(monsters.Count.ToString(), 0f, 0f, num, 15, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		this.MakeVisible(currentTile.explored);
		this.UpdateLabel();
	}
	
	public void MakeVisible(bool value)
	{
		this.visible = value;
		// Requires the army object to have at least two children.
		this.transform.GetChild(0).gameObject.SetActive(value);
		this.transform.GetChild(1).gameObject.SetActive(value);
		if (this.label != null)
		{
			this.label.hidden = (!value || LevelState.windowVisible);
		}
	}
	
	private void AddRandomUnit(int numberOfUnits)
	{
		for (int i = 0; i < numberOfUnits; i++)
		{
			// Splits the roll 33% swordsman, 30% archer, 37% cavalry; a roll of 0.5 gives an
			// archer.
			float value = UnityEngine.Random.value;
			Unit.Type type;
			if (value < 0.33f)
			{
				type = Unit.Type.Monster_Swordsman;
			}
			else if (value < 0.63f)
			{
				type = Unit.Type.Monster_Archer;
			}
			else
			{
				type = Unit.Type.Monster_Cavalry;
			}
			this.monsters.Add(new UnitOutOfCombat(type));
		}
	}
	
	public void UpdateLabel()
	{
		if (this.label != null)
		{
			Vector3 vector = Camera.main.WorldToScreenPoint(this.transform.GetChild(0).position);
			// The label's y is a negative distance from the screen top: with a screen height of
			// 800 and a point y of 600 it starts at -200, then moves by half the label height.
			this.label.position = new Vector3(vector.x + this.label.width / 5f, 
				-((float)Screen.height - vector.y) + this.label.height / 2f, this.label.position.z);
			// This replaces the hidden state set by MakeVisible, so the label shows only while the
			// army is visible and the card mode is not NONE, EMPEROR_SELECTION or SELECT_SPOILS.
			this.label.hidden = (!this.visible || (CardManager.Instance().mode == CardManager.Mode.NONE 
				|| CardManager.Instance().mode == CardManager.Mode.EMPEROR_SELECTION 
				|| CardManager.Instance().mode == CardManager.Mode.SELECT_SPOILS));
		}
	}
	
	public void Destroy()
	{
		
		if (this.label != null)
		{
			this.label.destroy();
			// Clearing the reference makes later MakeVisible or UpdateLabel calls skip the label.
			this.label = null;
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
