/*
 * Edits ship colors through hue, saturation and brightness sliders and a set of swatches. The
 * selected swatch's color is loaded into the sliders. Each slider change rebuilds the color, shows
 * it in the preview and writes it back to the selected swatch. LoadColorsFromShip fills the
 * swatches with the ship's distinct part colors.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
public class ShipMaterialEditor : MonoBehaviour {
	public Image preview;
	public MaterialUI[] materials;

	public Slider hSlider;
	public Slider sSlider;
	public Slider bSlider;
	
	[SerializeField]
	MaterialUI _selectedMaterial;

	public MaterialUI selectedMaterial {
		get {
			return _selectedMaterial;
		}

		set {
			// Selecting a swatch copies its color through the color setter, which moves the
			// sliders to match.
			_selectedMaterial = value;

			color = _selectedMaterial.color;
		}
	}

	[SerializeField]
	float _hue;
	public float hue {
		get {
			return _hue;
		}

		set {
			// Slider values are stored divided by 60 here, and by 5 and 10 below, so a hue slider
			// at 30 stores 0.5. The color setter multiplies by the same factors to move the
			// sliders back.
			_hue = value/60;
			preview.color = color;
			selectedMaterial.color = preview.color;
		}
	}

	[SerializeField]
	float _saturation;
	public float saturation {
		get {
			return _saturation;
		}
		
		set {
			_saturation = value/5;
			preview.color = color;
			selectedMaterial.color = preview.color;
		}
	}

	[SerializeField]
	float _brightness;
	public float brightness {
		get {
			return _brightness;
		}
		
		set {
			_brightness = value/10;
			preview.color = color;
			selectedMaterial.color = preview.color;
		}
	}

	public Color color {
		get {
			// Builds the color from the three stored HSB components.
			return new HSBColor (_hue, _saturation, _brightness).ToColor ();
		}

		set {
			HSBColor c = new HSBColor (value);
			hSlider.value = c.h*60;
			sSlider.value = c.s*5;
			bSlider.value = c.b*10;

			// The selected swatch gets the color rebuilt from HSB, not the raw value it was given.
			selectedMaterial.color = c.ToColor ();
		}
	}

	public void LoadColorsFromShip (Ship ship)
	{
		List<Color> cols = new List<Color> ();
		// ic is the next free swatch. It moves forward only when a new color is added, so it
		// always equals cols.Count. The loop stops once every swatch is filled or every part has
		// been checked.
		for (int i = 0, ic = 0; cols.Count < materials.Length && ic < materials.Length && i < ship.allParts.Count; i++) {
			Color c = ship.allParts [i].color;
			bool iscol = false;
			foreach (Color col in cols) {
				// Colors whose difference has a magnitude below 0.01 count as the same, so
				// near-identical parts share one swatch.
				if (Utility.magnitude (c - col) < 0.01f) {
					iscol = true;
					break;
				}
			}

			if (!iscol) {
				cols.Add (c);
				// Parts colored red, red and then blue give swatch 0 red and swatch 1 blue.
				// Swatches that get no color keep their earlier colors.
				materials [ic].color = c;
				++ic;
			}
		}

		// Selecting the first swatch loads its color into the sliders.
		selectedMaterial = materials [0];
	}
}
