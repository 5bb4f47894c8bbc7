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

    private static readonly System.Random random = new System.Random();

    private void OnEnable()
    {
        if (randomStrings != null && randomStrings.Length > 0)
        {
            text.text = randomStrings[random.Next(randomStrings.Length)].GetLocalizedString();
        }
    }
}
