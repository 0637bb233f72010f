/// <summary>
/// The sounds that SoundManager plays, in the order of its clips.
/// </summary>
public enum GameSound
{
    Menu_Forward,
    Menu_Back,
    Menu_DailyPrize,
    Menu_Coin_ChaChing
}
