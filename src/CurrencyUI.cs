using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player's coins.
/// </summary>
public class CurrencyUI : MonoBehaviour
{
    private static CurrencyUI currencyUI;

    [SerializeField] private Text coinText;

    public static CurrencyUI Instance()
    {
        return currencyUI;
    }

    void Awake()
    {
        currencyUI = this;
    }

    public void UpdateUI()
    {
        coinText.text = GameController.coins.ToString();
    }
}
