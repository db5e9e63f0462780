/*
 * Recolors a sibling lamp by string name. "normal" restores the lamp's own colors; "emergency" and
 * "sea" apply an inspector color to both of the lamp's color arguments.
 */
using UnityEngine;
public class DramaLamp : CacheBehaviour {
	[SerializeField][Me(true)]
	Lamp mLamp = null;
	[SerializeField]
	Color mEmergencyColor = Color.clear;
	[SerializeField]
	Color mSeaColor = Color.clear;
	void ChangeTo(Color color) {
		mLamp.ChangeColor(color, color);
	}
	void ChangeToNormal() {
		mLamp.ResetColor();
	}
	public void ChangeColorByName(string colorName) {
		switch(colorName) {
			case "normal":
				 ChangeToNormal();
				 break;
			case "emergency":
				 ChangeTo(mEmergencyColor);
				 break;
			case "sea":
				 ChangeTo(mSeaColor);
				 break;
			// An unknown name only logs an error and leaves the lamp unchanged.
			default:
				 Debug.LogError($"invalid colorName: {colorName}"); 
				 break;
		}
	}
}
