/*
 * Base for a button slot that slides between a hidden and a visible height, at an x position fixed
 * by its index. The button is visible only when both the animated showing state set by Show and
 * the flag set by SetExternalShowing are on. Animation runs as a coroutine on Master because this
 * class is not a MonoBehaviour.
 */
using System;
using UnityEngine;

public abstract class CityBarBase
{
	private Master master;

	private bool showing;

	/// <summary>
	/// Second visibility switch; the button is shown only when this and showing are both true.
	/// </summary>
	private bool externalShowFlag;

	protected int shownIndex;

	protected float xPosition;

	protected float yPosition;

	protected UIButton mainBtn;

	private int visibleIndex;

	/// <summary>
	/// Setting it slides a shown button to the new slot over 0.2 s; a hidden button only records
	/// the index.
	/// </summary>
	public int ShownIndex
	{
		get
		{
			return this.shownIndex;
		}
		set
		{
			this.SwitchShownIndex(value);
		}
	}

	public CityBarBase(Master master, int shownIndex)
	{
		this.master = master;
		this.shownIndex = shownIndex;
	}

	/// <summary>
	/// Applies the change at once only while showing; otherwise it is stored and used by the next
	/// Show(true).
	/// </summary>
	public void SetExternalShowing(bool enabled)
	{
		if (this.externalShowFlag != enabled)
		{
			this.externalShowFlag = enabled;
			if (this.showing)
			{
				this.ShowInstantly(enabled);
			}
		}
	}

	public virtual void ShowInstantly(bool enabled)
	{
		if (this.mainBtn != null)
		{
			this.mainBtn.hidden = !enabled;
		}
	}

	public void Show(bool enabled)
	{
		this.master.StartCoroutine(this.ShowEnumerator(enabled));
	}

	private void SwitchShownIndex(int newShownIndex)
	{
		if (this.showing)
		{
			this.xPosition = this.GetPositionX(newShownIndex);
			this.mainBtn.positionTo(0.2f, new Vector3(this.xPosition, this.GetVisiblePositionY(newShownIndex), 7f), new Func<float, float>(Easing.Linear.easeIn));
		}
		this.shownIndex = newShownIndex;
	}

	protected bool HasCreatedUI()
	{
		return this.mainBtn != null;
	}

	/// <summary>
	/// Slots are spaced 13.1% of screen width apart, so index 2 on a 1000-pixel screen gives
	/// (-0.006 + 0.262) * 1000 = 256.
	/// </summary>
	private float GetPositionX(int index)
	{
		return (-0.006f + 0.131f * (float)index) * (float)Screen.width;
	}

	private float GetVisiblePositionY(int index)
	{
		return (0.005f + 0.008f * (float)index) * (float)Screen.height;
	}

	/// <summary>
	/// The hidden height sits 0.2 screen heights away from the visible one, with the same per-index
	/// offset.
	/// </summary>
	private float GetHiddenPositionY(int index)
	{
		return (0.205f + 0.008f * (float)index) * (float)Screen.height;
	}

	/// <summary>
	/// Does nothing when already in the requested state. Hiding slides the button over 0.2 s, waits
	/// 0.5 s and stops if Show(true) arrived in the meantime, otherwise it hides the sprites.
	/// Showing makes the sprites visible and slides them from the hidden height to the visible one
	/// over 0.5 s.
	/// </summary>
	private System.Collections.IEnumerator ShowEnumerator(bool enabled)
	{
		if (this.showing != enabled)
		{
			this.xPosition = this.GetPositionX(this.shownIndex);
			this.showing = enabled;
			if (!enabled)
			{
				this.mainBtn.positionTo(0.2f, new Vector3(this.xPosition, this.GetHiddenPositionY(this.shownIndex), 7f), new Func<float, float>(Easing.Linear.easeIn));
				yield return new WaitForSeconds(0.5f);
				if (this.showing)
				{
					yield break;
				}
			}
			this.ShowInstantly(enabled && this.externalShowFlag);
			if (enabled)
			{
				this.mainBtn.positionFromTo(0.5f, new Vector3(this.xPosition, this.GetHiddenPositionY(this.shownIndex), 7f), new Vector3(this.xPosition, this.GetVisiblePositionY(this.shownIndex), 7f), new Func<float, float>(Easing.Linear.easeIn));
			}
		}
		yield break;
	}

	public virtual void Destroy()
	{
		if (this.mainBtn != null)
		{
			this.mainBtn.destroy();
		}
	}
}
