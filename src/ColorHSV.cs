/*
 * Holds a colour as hue in degrees, saturation, value and alpha, and converts to and from Unity's
 * RGB Color. The Color constructor derives the hue from whichever channel is largest. ToColor
 * splits the hue into six 60-degree sectors and rebuilds the three channels from them.
 */
using UnityEngine;

public class ColorHSV {
	public float h;
	public float s;
	public float v;
	float a;
	public ColorHSV(float h, float s, float v) {
		this.h = h;
		this.s = s;
		this.v = v;
		this.a = 1f;
	}
	public ColorHSV(float h, float s, float v, float a) {
		this.h = h;
		this.s = s;
		this.v = v;
		this.a = a;
	}
	/// <summary>
	/// Grey and black input get s = 0 and h = -1; ToColor returns grey whenever s is 0, before it
	/// reads h.
	/// </summary>
	public ColorHSV(Color color) {
		float min = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
		float max = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
		float delta = max-min;

		v = max;

		if(!Mathf.Approximately(max, 0))
			s = delta/max;
		else {
			s = 0;
			h = -1;
			return;
		}
		
		if(Mathf.Approximately(min, max)){
			v = max;
			s = 0;
			h = -1;
			return;
		}
		else {
			// Example: for (1, 0.5, 0), max is 1 and delta is 1, and red is largest, so h = 0.5,
			// which becomes 30 degrees after scaling by 60.
			if( color.r == max )
				h = ( color.g - color.b ) / delta;
			else if( color.g == max )
				h = 2 + ( color.b - color.r ) / delta;
			else
				h = 4 + ( color.r - color.g ) / delta;
		}
		h *= 60;
		if( h < 0 )
			h += 360;
	}
	public Color ToColor() {
		if(s == 0)
			return new Color(v, v, v, this.a);
		// hh gives the sector i and the fraction ff inside it. For h = 30, s = 1, v = 1: i = 0, ff
		// = 0.5, p = 0 and t = 0.5, which gives back (1, 0.5, 0).
		float hh = (h % 360)/60;
		int i = (int) Mathf.Floor(hh);
		float ff = hh - i;
		float vv = this.v;
		float p = vv*(1-s);
		float q = vv*(1-s*ff);
		float t = vv*(1-s*(1-ff));
		Color color = new Color(0, 0, 0, this.a);
		// h = 360 wraps to 0 and lands in sector 0, the same as pure red.
		switch(i) {
		case 0: {
			color.r = vv;
			color.g = t;
			color.b = p;
			break;
		}
		case 1: {
			color.r = q;
			color.g = vv;
			color.b = p;
			break;
		}
		case 2: {
			color.r = p;
			color.g = vv;
			color.b = t;
			break;
		}
		case 3: {
			color.r = p;
			color.g = q;
			color.b = vv;
			break;
		}
		case 4: {
			color.r = t;
			color.g = p;
			color.b = vv;
			break;
		}
		// The default case covers sector 5, between magenta and red.
		default: {
			color.r = vv;
			color.g = p;
			color.b = q;
			break;
		}
		}
		return color;
	}
	public override string ToString() {
		return string.Format("h: {0:0.00}, s: {1:0.00}, v: {2:0.00}, a: {3:0.00}", h, s, v, a );
	}
}
