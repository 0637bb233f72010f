using UnityEngine;

/// <summary>
/// The start menu; its spend badge shows once the coins reach the price set on it.
/// </summary>
public class MenuStart : MonoBehaviour
{
    [SerializeField] private GameObject spendNotification;
    [SerializeField] private int spendPrice = 100;

    public void CheckSpendNotification()
    {
        spendNotification.SetActive(GameController.coins >= spendPrice);
    }
}
