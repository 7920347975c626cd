namespace RenbeTo.Net.Properties
{
    /// <summary>
    /// Target of MainViewController's using alias "Localization". Inside namespace RenbeTo.Net
    /// the class RenbeTo.Net.Localization shadows that alias, so every string is read from
    /// there and this class has no members of its own.
    /// </summary>
    public class Localization
    {
    }
}
