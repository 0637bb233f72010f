using UnityEngine;

/// <summary>
/// Shows one menu and hides the others; menus holds one root per MenuType, in the enum's order.
/// </summary>
public class MenusManager : MonoBehaviour
{
    private static MenusManager menusManager;

    [SerializeField] private GameObject[] menus;

    public static MenusManager Instance()
    {
        return menusManager;
    }

    void Awake()
    {
        menusManager = this;
    }

    public void OpenMenu(MenuType menuType)
    {
        for (int i = 0; i < menus.Length; i++)
        {
            menus[i].SetActive(i == (int)menuType);
        }
    }
}
