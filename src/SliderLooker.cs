using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SliderLooker : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    // Update is called once per frame
    void Update()
    {
        // Rounds to one decimal: 3.46 becomes 34.6, rounds to 35, then shows 3.5.
        GetComponent<TextMeshProUGUI>().text = (Mathf.Round(GetComponentInParent<Slider>().value * 10) * 0.1f).ToString();
    }
}
