namespace ConfigurationService
{
    /// <summary>
    /// The terminal's settings, handed in through the ShoppingCartService constructor. This library
    /// ships no implementation.
    /// </summary>
    public interface iConfigurationService
    {
        /// <summary>
        /// Returns the named setting's value, or defaultValue where it is not set.
        /// </summary>
        T GetValue<T>(string name, T defaultValue);
    }
}
