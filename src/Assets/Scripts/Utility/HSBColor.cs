/*
 * Converts between Unity colours and hue, saturation and brightness, with hue stored as a fraction
 * of a full turn. ToColor clamps each RGB channel to 0..1 and keeps alpha as it is.
 */
using UnityEngine;

[System.Serializable]
public struct HSBColor {
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a){
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public HSBColor(float h, float s, float b){
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = 1f;
	}

	public HSBColor(Color col){
		h = 0;
		s = 0;
		b = 0;
		a = col.a;

		float max = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
		// Black (max 0) keeps hue and saturation at zero, which also avoids dividing by max.
		if(max <= 0){
			return;
		}
		float min = Mathf.Min(col.r, Mathf.Min(col.g, col.b));
		float dif = max - min;

		if(max > min){
			if(col.g == max){
				// Pure green (0, 1, 0) gives dif 1 and h = 0 / 1 * 60 + 120 = 120, which is scaled
				// to 1/3 below.
				h = (col.b - col.r) / dif * 60f + 120f;
			}else if(col.b == max){
				h = (col.r - col.g) / dif * 60f + 240f;
			}else if(col.b > col.g){
				h = (col.g - col.b) / dif * 60f + 360f;
			}else{
				h = (col.g - col.b) / dif * 60f;
			}
			if(h < 0){
				h = h + 360f;
			}
		}
		h *= 1f / 360f;
		s = dif / max;
		b = max;
	}

	public Color ToColor(){
		float r = b;
		float g = b;
		float bl = b;
		// Zero saturation is a grey: all three channels equal the brightness.
		if(s != 0){
			float max = b;
			float dif = b * s;
			float min = b - dif;
			float hue = h * 360f;

			// Each 60-degree band holds one channel at max and one at min, and ramps the third;
			// hue 120 falls in the third band with g at max and r and b at min.
			if(hue < 60f){
				r = max;
				g = hue * dif / 60f + min;
				bl = min;
			}else if(hue < 120f){
				r = -(hue - 120f) * dif / 60f + min;
				g = max;
				bl = min;
			}else if(hue < 180f){
				r = min;
				g = max;
				bl = (hue - 120f) * dif / 60f + min;
			}else if(hue < 240f){
				r = min;
				g = -(hue - 240f) * dif / 60f + min;
				bl = max;
			}else if(hue < 300f){
				r = (hue - 240f) * dif / 60f + min;
				g = min;
				bl = max;
			}else if(hue <= 360f){
				r = max;
				g = min;
				bl = -(hue - 360f) * dif / 60f + min;
			}else{
				r = 0;
				g = 0;
				bl = 0;
			}
		}
		return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(bl), a);
	}
}
