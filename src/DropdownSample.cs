/*
 * On a button click, writes the values of both dropdowns into a text label. If the placeholder
 * dropdown has no selection, meaning its value is -1 or lower, it writes an error message instead.
 */
using TMPro;
using UnityEngine;

/// <summary>
///    Provides a sample implementation of TMP_Dropdown list with the option of a text placeholder.
/// </summary>
public class DropdownSample : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n" + dropdownWithoutPlaceholder.value.ToString() + " - " + dropdownWithPlaceholder.value.ToString() : "Error: Please make a selection";
    }
}
