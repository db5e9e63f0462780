// Kui: a Slider the cursor can land on; left/right step its value (its onValueChanged then fires).
using System;
using UnityEngine;
using UnityEngine.UI;

public class KuiSlider : OnPressCaller
{
    /// <summary> Value change per left/right press. </summary>
    public float mStep = 0.1f;

    Slider mSlider;

    public Slider GetSlider()
    {
        if (mSlider == null)
        {
            mSlider = GetComponent<Slider>();
            if (mSlider == null) mSlider = GetComponentInChildren<Slider>();
        }
        return mSlider;
    }

    internal override bool OnCursorInput(Veci2 move)
    {
        var slider = GetSlider();
        if (move.x == 0 || slider == null) return false;
        // Rounded so repeated steps stay on clean values (0.7 + 0.1 = 0.8).
        slider.value = (float)Math.Round(slider.value + move.x * mStep, 4);
        return true;
    }
}
