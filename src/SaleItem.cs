/*
 * Holds one sale line as a flat copy: the cart line's quantity and first scanned barcode, plus the
 * product's code, name, money fields and four tax amount, rate and id triples, with no reference
 * back to Product.
 */
namespace DatabaseService
{
    /// <summary>
    /// One line of a sale, copied from a cart line by ShoppingCartExtension.ToSaleItems.
    /// </summary>
    public class SaleItem
    {
        public int Quantity { get; set; }
        public string ScannedBarcode { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// The unit price as on Product, not multiplied by Quantity: two units at 1.50 give Price
        /// 1.50.
        /// </summary>
        public decimal Price { get; set; }
        public decimal Fee { get; set; }
        public decimal Discount { get; set; }
        public decimal Deposit { get; set; }
        public decimal Tax1 { get; set; }
        public decimal TaxRate1 { get; set; }
        /// <summary>
        /// Named TaxId here but TaxID1 on Product; ToSaleItems copies between the two spellings.
        /// </summary>
        public int TaxId1 { get; set; }
        public decimal Tax2 { get; set; }
        public decimal TaxRate2 { get; set; }
        public int TaxId2 { get; set; }
        public decimal Tax3 { get; set; }
        public decimal TaxRate3 { get; set; }
        public int TaxId3 { get; set; }
        public decimal Tax4 { get; set; }
        public decimal TaxRate4 { get; set; }
        public int TaxId4 { get; set; }
    }
}
