/// <summary>
/// The menus that MenusManager opens, in the order of its menus.
/// </summary>
public enum MenuType
{
    START
}
