/*
 * Cycles the hue of a light, or of one colour property of the object's material, every frame.
 * Start reads the starting colour from the component chosen by type and randomises the timers so
 * instances drift apart. Update advances the hue and writes the colour back. DanceIsActive only
 * affects the light type, pushing it toward a bright, saturated state.
 */
using System;
using UnityEngine;

public class ColorCycle : MonoBehaviour
{
	public enum Type
	{
		Light_Effect_1,
		Material_Effect_EmisColor,
		Material_Effect_TintColor,
		Material_Effect_SpecColor
	}

	public ColorCycle.Type type = ColorCycle.Type.Material_Effect_SpecColor;

	private bool danceIsActive;

	private ColorHSV hsv;

	private float intensity;

	private float timer;

	private float valuerandom;

	public bool DanceIsActive
	{
		get
		{
			return this.danceIsActive;
		}
		set
		{
			this.danceIsActive = value;
		}
	}

	private void Start()
	{
		// Random starting phases keep several instances from pulsing in step.
		this.timer = UnityEngine.Random.Range(0f, 70f);
		this.valuerandom = UnityEngine.Random.Range(0f, 0.2f);
		switch (this.type)
		{
		case ColorCycle.Type.Light_Effect_1:
			// The light starts desaturated, dark and at zero intensity, and Update fades it toward
			// its targets.
			this.hsv = new ColorHSV(base.light.color);
			this.hsv.s = 0f;
			this.hsv.v = 0.1f;
			this.intensity = 0f;
			base.light.color = this.hsv.ToColor();
			base.light.intensity = this.intensity;
			break;
		case ColorCycle.Type.Material_Effect_EmisColor:
			this.hsv = new ColorHSV(base.renderer.material.GetColor("_EmisColor"));
			break;
		case ColorCycle.Type.Material_Effect_TintColor:
			this.hsv = new ColorHSV(base.renderer.material.GetColor("_TintColor"));
			break;
		case ColorCycle.Type.Material_Effect_SpecColor:
			this.hsv = new ColorHSV(base.renderer.material.GetColor("_SpecColor"));
			break;
		}
	}

	private void Update()
	{
		this.timer += Time.deltaTime * 6f;
		this.valuerandom += Time.deltaTime * 0.2f;
		switch (this.type)
		{
		case ColorCycle.Type.Light_Effect_1:
			// Hue advances 15 degrees per second and wraps to 0 after passing 360.
			this.hsv.h += Time.deltaTime * 15f;
			if (this.hsv.h > 360f)
			{
				this.hsv.h = 0f;
			}
			if (!this.danceIsActive)
			{
				// Using Time.deltaTime as the Lerp factor eases each value gradually toward the
				// idle targets (s 0, v 0.5, intensity 0.5), or while dancing toward s 1, v 1 and
				// intensity 5.
				this.hsv.s = Mathf.Lerp(this.hsv.s, 0f, Time.deltaTime);
				this.intensity = Mathf.Lerp(this.intensity, 0.5f, Time.deltaTime);
				this.hsv.v = Mathf.Lerp(this.hsv.v, 0.5f, Time.deltaTime);
			}
			else
			{
				this.hsv.s = Mathf.Lerp(this.hsv.s, 1f, Time.deltaTime);
				this.intensity = Mathf.Lerp(this.intensity, 5f, Time.deltaTime);
				this.hsv.v = Mathf.Lerp(this.hsv.v, 1f, Time.deltaTime);
			}
			base.light.color = this.hsv.ToColor();
			base.light.intensity = this.intensity;
			break;
		case ColorCycle.Type.Material_Effect_EmisColor:
			this.hsv.h += Time.deltaTime * 15f;
			if (this.hsv.h > 360f)
			{
				this.hsv.h = 0f;
			}
			base.renderer.material.SetColor("_EmisColor", this.hsv.ToColor());
			break;
		case ColorCycle.Type.Material_Effect_TintColor:
			this.hsv.h += Time.deltaTime * 15f;
			if (this.hsv.h > 360f)
			{
				this.hsv.h = 0f;
			}
			base.renderer.material.SetColor("_TintColor", this.hsv.ToColor());
			break;
		case ColorCycle.Type.Material_Effect_SpecColor:
			// timer grows by 6 per second, so the hue swings between 15 and 51 degrees and back;
			// value swings more slowly between 0.2 and 0.35.
			this.hsv.h = 15f + Mathf.PingPong(this.timer, 36f);
			this.hsv.v = 0.2f + Mathf.PingPong(this.valuerandom, 0.15f);
			base.renderer.material.SetColor("_SpecColor", this.hsv.ToColor());
			break;
		}
	}
}
