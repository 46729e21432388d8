/*
 * Runs the cart once from the console. A dictionary-backed configuration sets a maximum cart
 * amount, and the cart's four events are wired to console output before anything is scanned. Three
 * products are then added, one is taken off in two steps, and a costly item is tried against the
 * limit. Finally it prints the remaining lines, the checkout and vend flags, the totals and the
 * sale lines, and calls Stop.
 */
using ConfigurationService;
using DatabaseService;
using ShoppingCartService;
using System;
using System.Collections.Generic;

namespace Example
{
    // The terminal's part: its settings, read from a dictionary.
    public class DictionaryConfiguration : iConfigurationService
    {
        private readonly Dictionary<string, object> settings;

        public DictionaryConfiguration(Dictionary<string, object> settings)
        {
            this.settings = settings;
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            // The stored object is cast straight to T, so a value must be stored as exactly the
            // type asked for; a boxed decimal read as int throws InvalidCastException. A name
            // missing from the dictionary gets defaultValue.
            return settings.ContainsKey(name) ? (T)settings[name] : defaultValue;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            // The limit is stored as a decimal literal (20.00M), so reading it as decimal passes
            // the cast in GetValue.
            var configuration = new DictionaryConfiguration(new Dictionary<string, object>()
            {
                { SettingNames.SHOPPINGCART_MAXAMOUNT, 20.00M }
            });
            iShoppingCartService cart = new ShoppingCartService.ShoppingCartService(configuration);
            // Handlers are attached before the first AddItem so that no limit or removal event
            // raised during scanning is missed.
            cart.ShoppingCartMaxAmountExceeded += (s, message) => Console.WriteLine("Max amount: " + message);
            cart.ShoppingCartMaxQuantityExceeded += (s, message) => Console.WriteLine("Max quantity: " + message);
            cart.ConfirmRemoval += (s, item) => Console.WriteLine("Confirm removal of " + item.Product.Name);
            cart.ShoppingCartCancelled += (s, e) => Console.WriteLine("Cart cancelled");

            var water = new Product() { Id = 1, Code = "W01", Name = "Water", Price = 1.50M, Deposit = 0.10M, TaxRate1 = 0.05M, TaxID1 = 1 };
            var crisps = new Product() { Id = 2, Code = "C02", Name = "Crisps", Price = 2.00M, TaxRate1 = 0.05M, TaxID1 = 1 };
            var sandwich = new Product() { Id = 3, Code = "S03", Name = "Sandwich", Price = 4.00M, Fee = 0.50M, Discount = 1.00M };

            cart.Start();
            cart.AddItem(water, "5000001");
            // As the tests show, a second scan of the same product raises the existing line to
            // quantity 2 and keeps the first barcode.
            cart.AddItem(water, "5000001");
            // The third argument is a slot number; the line's SlotNumbers maps the unit's position
            // in the line to it, here {1: 12}.
            cart.AddItem(crisps, "5000002", 12);
            cart.AddItem(sandwich, "5000003");
            // Sandwich has one unit, so this raises ConfirmRemoval and leaves the line in place;
            // the next call, passing false, takes the line without asking.
            cart.RemoveItem(sandwich);
            cart.RemoveItem(sandwich, false);
            // Pushes the cart over the maximum amount, so it is taken back out.
            cart.AddItem(new Product() { Id = 4, Name = "Wine", Price = 19.00M }, "5000004");

            foreach (var line in cart.GetShoppingCart())
            {
                Console.WriteLine($"{line.Product.Name} x {line.Quantity} (barcode {line.ScannedBarcode}, slots {string.Join(",", line.SlotNumbers.Values)})");
            }
            // Crisps carries slot 12, so HasVends reports true while water, with no slot, adds
            // nothing to it.
            Console.WriteLine($"Can checkout: {cart.CanCheckout()}, has vends: {cart.HasVends()}");

            var total = cart.GetShoppingCart().GetShoppingCartTotal(configuration);
            Console.WriteLine($"Items {total.TotalItems}, subtotal {total.SubTotal}, deposits {total.TotalDeposits}, taxes {total.TotalTaxes}, total {total.Total}");

            foreach (var sale in cart.GetShoppingCart().ToSaleItems())
            {
                Console.WriteLine($"Sale line: {sale.ProductCode} {sale.ProductName} x {sale.Quantity} at {sale.Price}, tax rate {sale.TaxRate1} (id {sale.TaxId1})");
            }
            cart.Stop();
        }
    }
}
