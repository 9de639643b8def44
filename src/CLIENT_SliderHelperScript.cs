/*
 * Binds a slider and a text field to one positive value on a log scale; a typed positive number
 * takes over each LateUpdate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_SliderHelperScript : CLIENT_SettingHelperIndividualScript
{
    public Slider _slider;
    public TMP_InputField _inputField;
    public void onSliderChange()
    {
        // Slider 0 gives 10^-1 = 0.1, 0.5 gives 1, and 1 gives 10.
        Value = Mathf.Pow(10, _slider.value * 2 - 1);
        _inputField.text = Value.ToString();
    }

    private void LateUpdate()
    {
        float typedValue;
        if (float.TryParse(_inputField.text, out typedValue) && typedValue > 0)
        {
            Value = typedValue;
            // This inverts the slider curve, so a typed 1 gives 0.5. Text that is not a positive
            // number is overwritten with the current value.
            _slider.value = Mathf.Log10(typedValue)/ 2 + 0.5f;
        }
        else
        {
            _inputField.text = Value.ToString();
        }
    }

    public override void setValue(float newValue) {
        base.setValue(newValue);

        _slider.value = Mathf.Log10(Value)/ 2 + 0.5f;
    }
}
