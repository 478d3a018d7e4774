/*
 * When the button handler runs, shows both dropdowns' selected indices in the text label, or an
 * error message when the placeholder dropdown's value is -1.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        text.text = dropdownWithPlaceholder.value > -1
            ? "Selected values:\n"
              + dropdownWithoutPlaceholder.value + " - "
              + dropdownWithPlaceholder.value
            : "Error: Please make a selection";
    }
}
