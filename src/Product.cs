namespace DatabaseService
{
    /// <summary>
    /// A product as the terminal looks it up and hands it to the cart. Money and rates are decimal,
    /// since they are summed straight into the cart totals.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Fee { get; set; }
        public decimal Discount { get; set; }
        public decimal Deposit { get; set; }
        public decimal Tax1 { get; set; }
        public decimal TaxRate1 { get; set; }
        public int TaxID1 { get; set; }
        public decimal Tax2 { get; set; }
        public decimal TaxRate2 { get; set; }
        public int TaxID2 { get; set; }
        public decimal Tax3 { get; set; }
        public decimal TaxRate3 { get; set; }
        public int TaxID3 { get; set; }
        public decimal Tax4 { get; set; }
        public decimal TaxRate4 { get; set; }
        public int TaxID4 { get; set; }
    }
}
