/*
 * Keeps a list of monster nests behind a city-bar button and shows their count on a label over it.
 * Nests come in through AddMonsterNest or AddMonsterNests and leave through RemoveMonsterNest.
 * Each change goes through OnChangedMonsterNestCount, which shows the bar when the count leaves
 * zero and hides it when the count returns to zero. Pressing the button passes the constructor's
 * callback a function that hands out the nests in turn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MonsterNestBar : CityBarBase {

	private UITextInstance countLabel;
	private int monsterNestCount = 0;

	private List<MonsterNest> monsterNests = new List<MonsterNest> ();
	/// <summary>
	/// The callback is given GetNextMonsterNest itself rather than a nest, so the receiver can pull
	/// as many nests as it needs.
	/// </summary>
	private Action<Func<MonsterNest>> nextMonsterNestAction;

	public MonsterNestBar (Master master, Action<Func<MonsterNest>> nextMonsterNestAction) : base (master, 0) {
		this.nextMonsterNestAction = nextMonsterNestAction;
	}

	public void AddMonsterNests (List<MonsterNest> monsterNests) {
		this.monsterNests.AddRange (monsterNests);
		CreateUI ();
		OnChangedMonsterNestCount ();
	}

	public void AddMonsterNest (MonsterNest monsterNest) {
		// Inserting at the front makes a new nest the next one GetNextMonsterNest returns.
		monsterNests.Insert (0, monsterNest);

		// The UI is built lazily on the first add, whether single or through AddMonsterNests, so
		// countLabel exists before the count changes.
		CreateUI ();
		OnChangedMonsterNestCount ();
	}

	public void RemoveMonsterNest (MonsterNest monsterNest) {
		monsterNests.Remove (monsterNest);
		OnChangedMonsterNestCount ();
	}

	public override void ShowInstantly (bool enabled) {
		base.ShowInstantly (enabled);

		if (countLabel != null) {
			countLabel.hidden = !enabled;
		}

	}

	public override void Destroy () {
		if (countLabel != null) {
			countLabel.destroy ();
			countLabel = null;
		}

		base.Destroy ();
	}

	private MonsterNest GetNextMonsterNest () {
		if (monsterNests.Count == 0) {
			return null;
		}

		// Rotates the list: with [A, B, C] this returns A and leaves [B, C, A], so repeated calls
		// cycle through every nest.
		MonsterNest result = monsterNests [0];

		monsterNests.RemoveAt (0);
		monsterNests.Add (result);

		return result;
	}

	private void OnChangedMonsterNestCount () {
		int newMonsterNestCount = monsterNests.Count;

		// countLabel is touched only when the count changes, and the count can only leave zero
		// after an add has built the UI.
		if (monsterNestCount != newMonsterNestCount) {
			
			if (newMonsterNestCount == 0) {
				Show (false);
			} else if (monsterNestCount == 0) {
				Show (true);
			}

			countLabel.text = newMonsterNestCount.ToString ();
			monsterNestCount = newMonsterNestCount;
		
		}

	}

	private void CreateUI () {
		if (!HasCreatedUI ()) {
			mainBtn = UIButton.create (Master.UI_ATLAS1, "CityBtn2.png", "CityBtn2.png", 0, 0, 7);
			mainBtn.setSize (mainBtn.width * Master.uiScale, mainBtn.height * Master.uiScale);
			mainBtn.hidden = true;

			if (nextMonsterNestAction != null) {
				mainBtn.onTouchUpInside += (UIButton btn) => nextMonsterNestAction (GetNextMonsterNest);
			}

			countLabel = Master.FONT1.addTextInstance ("1", 0f, 0f, 0.65f * Master.uiScale, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
			countLabel.parentUIObject = mainBtn;
			countLabel.positionFromBottom(0.05f, 0.132f);
			countLabel.hidden = true;
		}
	}

}
