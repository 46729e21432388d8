namespace ConfigurationService
{
    /// <summary>
    /// Names of the settings the cart reads through iConfigurationService.
    /// </summary>
    public static class SettingNames
    {
        // Cart value limit, 0 for none.
        public const string SHOPPINGCART_MAXAMOUNT = "SHOPPINGCART_MAXAMOUNT";
        // Limit on the sum of quantities, 0 for none.
        public const string SHOPPINGCART_MAXQUANTITY = "SHOPPINGCART_MAXQUANTITY";
        // Amount per unit, or percentage of the price, depending on the fee type.
        public const string TIEREDPRICING_TIEREDPRICINGFEE = "TIEREDPRICING_TIEREDPRICINGFEE";
        // A tieredPricingFeeTypes value.
        public const string TIEREDPRICING_TIEREDPRICINGFEETYPE = "TIEREDPRICING_TIEREDPRICINGFEETYPE";
        // A tieredPricingTypes value.
        public const string TIEREDPRICING_TIEREDPRICINGTYPE = "TIEREDPRICING_TIEREDPRICINGTYPE";
    }

    public enum tieredPricingFeeTypes
    {
        FEE,
        PERCENTAGE
    }

    public enum tieredPricingTypes
    {
        NONE,
        FEE,
        DISCOUNT
    }
}
