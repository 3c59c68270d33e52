/*
 * One color swatch in the ship material editor, tied to its image color and to whether the editor
 * has it selected.
 */
using UnityEngine;

using UnityEngine.UI;
public class MaterialUI : MonoBehaviour
{
	public ShipMaterialEditor matEditor;
	public Image img;

	public bool selected {
		get {
			return matEditor.selectedMaterial == this;
		}
		set {
			// Setting false does nothing; a swatch is deselected only when another one is
			// selected.
			if (value)
				matEditor.selectedMaterial = this;
		}
	}

	public Color color {
		get {
			return img.color;
		}

		set {
			img.color = value;
		}
	}

}
