// Stand-in for I2 Localization (Inter Illusion, namespace I2.Loc): the game's scripts only import the namespace and use the
// game's own Localization class, so nothing of the plug-in is called.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
