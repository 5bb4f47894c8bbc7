using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Shows one of its strings, picked at random, each time it is enabled.
/// </summary>
public class RandomStringInText : MonoBehaviour
{
    public TextMeshProUGUI text;
    [SerializeField] private LocalizedString[] randomStrings;

    private void OnEnable()
    {
        if (randomStrings.Length > 0)
        {
            text.text = randomStrings[Random.Range(0, randomStrings.Length)].GetLocalizedString();
        }
    }
}
