/*
 * UI slot that links one City to a button showing a food progress bar and a label with the turns
 * left until the next level-up. LinkToCity creates the sprites on first use, swaps the touch
 * handler and slides the slot in or out through CityBarBase. Update redraws the bar and label from
 * the city's food fields each time it is called.
 */
using System;
using UnityEngine;

public class CityBar : CityBarBase
{
	private UISprite foodBar;

	private UITextInstance foodLabel;

	/// <summary>
	/// Slot index given at construction; the linked city's buttonNumber is this plus one.
	/// </summary>
	private int index;

	/// <summary>
	/// Handler currently attached to mainBtn, kept so it can be removed when the link changes.
	/// </summary>
	private Action<UIButton> onTouchUpInside;

	public City city { get; private set; }

	public CityBar(Master master, int index) : base(master, index)
	{
		this.index = index;
	}

	public void Update(int playerCities)
	{
		this.UpdateFoodStorage();
		this.UpdateFoodIncome(playerCities);
	}

	/// <summary>
	/// Fill fraction is full once ReadyToLevelUp is true. While a level-up is pending but not yet
	/// visible, the stock has already lost 100, so 100 is added back: food 5 with 15 not yet
	/// visible gives 0.9. Otherwise the fraction is (food - not visible) / 100. The bar height is
	/// that fraction of 52.5% of the button height.
	/// </summary>
	public void UpdateFoodStorage()
	{
		if (this.foodBar != null && this.city != null)
		{
			float num;
			if (this.city.ReadyToLevelUp())
			{
				num = 1f;
			}
			else if (this.city.WillLevelUp())
			{
				num = (float)(this.city.food - this.city.foodNotYetVisible + 100) / 100f;
			}
			else
			{
				num = (float)(this.city.food - this.city.foodNotYetVisible) / 100f;
			}
			num = Mathf.Clamp01(num);
			this.foodBar.setSize(this.foodBar.width, Mathf.Lerp(0f, this.mainBtn.height * 0.525f, num));
			this.foodBar.positionFromBottom(0.265f, -0.36f);
		}
	}

	/// <summary>
	/// The label shows turns until 100 food as ceil((100 - food) / effective income), clamped to
	/// 0..99; 40 food at 6 per turn shows 10. It shows "0" when a level-up is pending and "-" when
	/// income is zero or negative. A positive income keeps the effective income at 1 or more, so
	/// the division never uses zero. Text is black above 5 income and red otherwise.
	/// </summary>
	public void UpdateFoodIncome(int playerCities)
	{
		if (this.foodBar != null && this.city != null)
		{
			if (this.city.foodIncome > 5)
			{
				this.foodLabel.color = Color.black;
			}
			else
			{
				this.foodLabel.color = new Color(0.619f, 0f, 0.274f);
			}
			if (this.city.WillLevelUp())
			{
				this.foodLabel.text = "0";
			}
			else if (this.city.foodIncome > 0)
			{
				this.foodLabel.text = string.Empty + Mathf.Clamp(Mathf.CeilToInt((float)(100 - this.city.food) / (float)this.city.GetEffectiveFoodIncome(playerCities)), 0, 99);
			}
			else
			{
				this.foodLabel.text = "-";
			}
		}
	}

	public Vector3 GetFoodIconPosition()
	{
		return new Vector3(this.xPosition, -0.105f * (float)Screen.height, 0f);
	}

	public bool IsLinkedToCity()
	{
		return this.city != null;
	}

	public bool IsLinkedToCity(City city)
	{
		return this.city == city;
	}

	/// <summary>
	/// Passing null unlinks and hides the slot. CreateUI runs before the stored handler changes, so
	/// it attaches the old handler, which is then removed and replaced by the new one.
	/// </summary>
	public void LinkToCity(City newCity, Action<UIButton> newOnTouchUpInside)
	{
		if (newCity != null)
		{
			if (!base.HasCreatedUI())
			{
				this.CreateUI();
			}
			newCity.buttonNumber = this.index + 1;
		}
		if (this.mainBtn != null)
		{
			if (this.onTouchUpInside != null)
			{
				this.mainBtn.onTouchUpInside -= this.onTouchUpInside;
			}
			if (newOnTouchUpInside != null)
			{
				this.mainBtn.onTouchUpInside += newOnTouchUpInside;
			}
		}
		this.onTouchUpInside = newOnTouchUpInside;
		this.city = newCity;
		base.Show(newCity != null);
	}

	/// <summary>
	/// Destroys the bar and label, then lets the base class destroy the button.
	/// </summary>
	public override void Destroy()
	{
		if (this.foodBar != null)
		{
			this.foodBar.destroy();
			this.foodBar = null;
		}
		if (this.foodLabel != null)
		{
			this.foodLabel.destroy();
			this.foodLabel = null;
		}
		base.Destroy();
	}

	/// <summary>
	/// Creates the button, bar and label hidden, with the bar and label parented to the button so
	/// they move with it; Show reveals them later.
	/// </summary>
	private void CreateUI()
	{
		if (!base.HasCreatedUI())
		{
			this.mainBtn = UIButton.create(Master.UI_ATLAS1, "CityBtn1.png", "CityBtn1.png", 0, 0, 7);
			this.mainBtn.setSize(this.mainBtn.width * Master.uiScale, this.mainBtn.height * Master.uiScale);
			this.mainBtn.hidden = true;
			if (this.onTouchUpInside != null)
			{
				this.mainBtn.onTouchUpInside += this.onTouchUpInside;
			}
			this.foodBar = Master.UI_ATLAS4.addSprite("FoodProgressBar.png", 0, 0, 6);
			this.foodBar.setSize(this.foodBar.width * Master.uiScale, (float)Screen.height * 0.01f * Master.uiScale);
			this.foodBar.parentUIObject = this.mainBtn;
			this.foodBar.hidden = true;
			this.foodBar.positionFromBottom(0.265f, -0.36f);
			this.foodLabel = Master.FONT1.addTextInstance("(0)", 0f, 0f, 0.65f * Master.uiScale, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
			this.foodLabel.parentUIObject = this.mainBtn;
			this.foodLabel.positionFromBottom(0.045f, 0.03f);
			this.foodLabel.hidden = true;
		}
	}

	/// <summary>
	/// Extends the base visibility switch to the bar and label.
	/// </summary>
	public override void ShowInstantly(bool enabled)
	{
		base.ShowInstantly(enabled);
		if (this.foodBar != null)
		{
			this.foodBar.hidden = !enabled;
		}
		if (this.foodLabel != null)
		{
			this.foodLabel.hidden = !enabled;
		}
	}
}
