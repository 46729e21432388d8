/*
 * Exercises the cart through iShoppingCartService, using an in-memory settings double whose values
 * each test sets before acting. xUnit builds a new class instance per test, so every test gets a
 * fresh cart, settings and event log. Both limit events are logged as "amount: …" or "quantity: …"
 * strings, so tests can check their order and text. The tests cover how AddItem merges lines and
 * records slots, how a limit takes a unit back out, how removal, EmptyCart, Start and Stop change
 * the lines and raise events, and how GetShoppingCartTotal and ToSaleItems read a snapshot list.
 */
using ConfigurationService;
using DatabaseService;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;

namespace ShoppingCartService.Tests
{
    public class ShoppingCartServiceTests
    {
        // The terminal's settings, as the caller hands them in.
        private class Settings : iConfigurationService
        {
            public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

            public T GetValue<T>(string name, T defaultValue)
            {
                // TryGetValue then a direct cast, so a stored value must be boxed as the exact
                // type requested, and an unset name yields defaultValue.
                return Values.TryGetValue(name, out object value) ? (T)value : defaultValue;
            }
        }

        private readonly Settings settings = new Settings();
        private readonly iShoppingCartService cart;
        private readonly List<string> limitEvents = new List<string>();
        /// <summary>
        /// Both products cost 10.00, so a limit of 15 lets one unit in and stops the second.
        /// </summary>
        private readonly Product apple = new Product() { Id = 1, Code = "A1", Name = "Apple", Price = 10.00M };
        private readonly Product bread = new Product() { Id = 2, Code = "B2", Name = "Bread", Price = 10.00M };

        public ShoppingCartServiceTests()
        {
            cart = new ShoppingCartService(settings);
            cart.ShoppingCartMaxAmountExceeded += (s, message) => limitEvents.Add("amount: " + message);
            cart.ShoppingCartMaxQuantityExceeded += (s, message) => limitEvents.Add("quantity: " + message);
        }

        [Fact]
        public void AddItem_MakesALineThenBumpsItsQuantity()
        {
            var actions = new List<NotifyCollectionChangedAction>();
            // The null-product add further down raises no change at all, so only three actions are
            // expected.
            cart.ShoppingCart.CollectionChanged += (s, e) => actions.Add(e.Action);

            cart.AddItem(apple, "111");
            cart.AddItem(apple, "222", 4);
            cart.AddItem(bread, "333", 3);
            cart.AddItem(null, "444");

            // The second apple scan replaces the existing line (Replace) instead of adding a new
            // one.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Add }, actions);
            var lines = cart.GetShoppingCart();
            Assert.Equal(2, lines.Count);
            Assert.Equal(2, lines[0].Quantity);
            Assert.Equal("111", lines[0].ScannedBarcode);
            // Only the second apple unit had a slot, so the map holds unit 2 → slot 4 and no entry
            // for unit 1.
            Assert.Equal(new Dictionary<int, int>() { { 2, 4 } }, lines[0].SlotNumbers);
            Assert.Equal(new Dictionary<int, int>() { { 1, 3 } }, lines[1].SlotNumbers);
        }

        [Theory]
        [InlineData(SettingNames.SHOPPINGCART_MAXAMOUNT, 15, "amount", "{0:c}")]
        [InlineData(SettingNames.SHOPPINGCART_MAXQUANTITY, 1, "quantity", "{0}")]
        public void AddItem_OverALimitTakesTheUnitBackOut(string setting, int limit, string kind, string format)
        {
            var confirmations = 0;
            cart.ConfirmRemoval += (s, item) => confirmations++;
            // InlineData supplies an int; it is stored boxed as decimal because Settings casts
            // straight to T.
            settings.Values[setting] = (decimal)limit;

            cart.AddItem(apple, "111");
            // 10 + 10 = 20 passes 15 in the amount case, and 2 units pass 1 in the quantity case,
            // so this unit is taken back out.
            cart.AddItem(apple, "111");
            cart.AddItem(bread, "222");

            Assert.Single(cart.GetShoppingCart());
            Assert.Equal(1, cart.GetShoppingCart()[0].Quantity);
            // Taking a unit back out over a limit raises no ConfirmRemoval.
            Assert.Equal(0, confirmations);
            // The amount limit is formatted as currency ("{0:c}") and the quantity limit as a
            // plain number.
            var expected = $"{kind}: Adding item causes cart to exceed maximum {kind} of " + string.Format(format, (decimal)limit);
            Assert.Equal(new[] { expected, expected }, limitEvents);
        }

        [Fact]
        public void AddItem_AmountLimitIsCheckedBeforeQuantityLimit()
        {
            settings.Values[SettingNames.SHOPPINGCART_MAXAMOUNT] = 15.00M;
            settings.Values[SettingNames.SHOPPINGCART_MAXQUANTITY] = 1M;

            cart.AddItem(apple, "111");
            cart.AddItem(bread, "222");

            // Adding bread breaks both limits (20 > 15 and 2 > 1), yet only the amount event is
            // raised.
            Assert.StartsWith("amount: ", Assert.Single(limitEvents));
            Assert.Single(cart.GetShoppingCart());
        }

        [Fact]
        public void RemoveItem_TakesOneUnitAndConfirmsTheLast()
        {
            ShoppingCartItem confirmed = null;
            var cancelled = 0;
            cart.ConfirmRemoval += (s, item) => confirmed = item;
            cart.ShoppingCartCancelled += (s, e) => cancelled++;
            cart.AddItem(apple, "111");
            cart.AddItem(apple, "111");
            cart.AddItem(bread, "222");

            cart.RemoveItem(apple);
            Assert.Equal(1, cart.GetShoppingCart()[0].Quantity);

            // Apple is down to its last unit, so removal raises ConfirmRemoval with the line
            // itself and keeps it.
            cart.RemoveItem(apple);
            Assert.Same(cart.GetShoppingCart()[0], confirmed);
            Assert.Equal(2, cart.GetShoppingCart().Count);

            // Passing false removes the last apple unit without confirming; bread remains, so no
            // cancellation fires.
            cart.RemoveItem(apple, false);
            Assert.Equal(0, cancelled);
            // Null and an absent product must be ignored without throwing.
            cart.RemoveItem(null);
            cart.RemoveItem(apple, false);
            // Removing the last line leaves the cart empty, which raises ShoppingCartCancelled
            // once.
            cart.RemoveItem(bread, false);
            Assert.False(cart.CanCheckout());
            Assert.Equal(1, cancelled);
        }

        [Fact]
        public void RemoveItem_DropsTheSlotOfTheUnitTakenOff()
        {
            cart.AddItem(apple, "111", 5);
            cart.AddItem(apple, "111", 6);
            // Removing a unit drops the slot of unit 2 (slot 6), so the next scan becomes unit 2
            // with slot 7.
            cart.RemoveItem(apple);
            cart.AddItem(apple, "111", 7);
            Assert.Equal(new Dictionary<int, int>() { { 1, 5 }, { 2, 7 } }, cart.GetShoppingCart()[0].SlotNumbers);

            cart.EmptyCart();
            cart.AddItem(apple, "111");
            cart.AddItem(apple, "111", 5);
            // Unit 2 held the only slot (5); once it is removed no slot is left, so HasVends is
            // false.
            cart.RemoveItem(apple);
            Assert.False(cart.HasVends());
        }

        [Fact]
        public void RemoveAllItem_DropsTheWholeLineWithoutCancelling()
        {
            var cancelled = 0;
            cart.ShoppingCartCancelled += (s, e) => cancelled++;
            cart.AddItem(apple, "111");
            cart.AddItem(apple, "111");

            // Bread is not in the cart, so this changes nothing.
            cart.RemoveAllItem(bread);
            // Apple's whole line (quantity 2) goes at once, and emptying the cart this way raises
            // no cancellation.
            cart.RemoveAllItem(apple);

            Assert.Empty(cart.GetShoppingCart());
            Assert.Equal(0, cancelled);
        }

        [Fact]
        public void StopEmptiesTheCartAndStartKeepsIt()
        {
            cart.AddItem(apple, "111");
            // Start keeps lines already in the cart; only Stop empties it.
            cart.Start();
            Assert.True(cart.CanCheckout());

            cart.Stop();
            Assert.Empty(cart.ShoppingCart);
        }

        [Fact]
        public void ReadingTheCart()
        {
            Assert.False(cart.CanCheckout());
            cart.AddItem(apple, "111");
            // GetShoppingCart returns a snapshot, so the later bread line does not appear in it.
            var snapshot = cart.GetShoppingCart();
            Assert.True(cart.CanCheckout());
            Assert.False(cart.HasVends());

            cart.AddItem(bread, "222", 3);

            Assert.Single(snapshot);
            Assert.True(cart.HasVends());
        }

        [Fact]
        public void GetShoppingCartTotal_AddsUpTheLines()
        {
            // An empty list totals 0.00.
            Assert.Equal(0.00M, new List<ShoppingCartItem>().GetShoppingCartTotal(settings).Total);
            var product = new Product() { Id = 3, Price = 10.00M, Fee = 1.00M, Discount = 2.00M, Deposit = 0.50M, TaxRate1 = 0.05M, TaxRate4 = 0.001M };
            cart.AddItem(product, "333");
            cart.AddItem(product, "333");
            cart.AddItem(product, "333");

            var total = cart.GetShoppingCart().GetShoppingCartTotal(settings);

            Assert.Equal(3, total.TotalItems);
            Assert.Equal(30.00M, total.SubTotal);
            // 27 = subtotal 30 − discounts 6 + fees 3, the base on which taxes are taken.
            Assert.Equal(27.00M, total.TotalProducts);
            Assert.Equal(6.00M, total.TotalDiscounts);
            Assert.Equal(3.00M, total.TotalFees);
            Assert.Equal(1.50M, total.TotalDeposits);
            // 1.35 on TaxRate1 plus 0.027 on TaxRate4, rounded.
            Assert.Equal(1.38M, total.TotalTaxes);
            // 29.88 = products 27 + deposits 1.50 + taxes 1.38.
            Assert.Equal(29.88M, total.Total);
        }

        private ShoppingCartTotal TieredTotal(tieredPricingTypes type, tieredPricingFeeTypes feeType, decimal fee, int quantity)
        {
            settings.Values[SettingNames.TIEREDPRICING_TIEREDPRICINGTYPE] = type;
            settings.Values[SettingNames.TIEREDPRICING_TIEREDPRICINGFEETYPE] = feeType;
            settings.Values[SettingNames.TIEREDPRICING_TIEREDPRICINGFEE] = fee;
            var product = new Product() { Id = 4, Price = 2.35M, TaxRate2 = 0.10M };
            // The line is built directly with its quantity, bypassing AddItem and its limits.
            var lines = new List<ShoppingCartItem>() { new ShoppingCartItem() { Product = product, Quantity = quantity } };
            return lines.GetShoppingCartTotal(settings);
        }

        [Fact]
        public void GetShoppingCartTotal_AppliesTieredPricing()
        {
            // 0.25 a unit on 4 units, taxed at 10%: taxes 0.94 + 0.10.
            var total = TieredTotal(tieredPricingTypes.FEE, tieredPricingFeeTypes.FEE, 0.25M, 4);
            Assert.Equal(1.00M, total.TieredFee);
            Assert.Equal(1.00M, total.TotalFees);
            Assert.Equal(1.04M, total.TotalTaxes);
            // 11.44 = subtotal 9.40 + tiered fee 1.00 + taxes 1.04.
            Assert.Equal(11.44M, total.Total);

            // 10% of 2.35 is 0.235, rounded to 0.24; its tax is taken on 0.235.
            total = TieredTotal(tieredPricingTypes.FEE, tieredPricingFeeTypes.PERCENTAGE, 10M, 1);
            Assert.Equal(0.24M, total.TieredFee);
            Assert.Equal(0.26M, total.TotalTaxes);
            Assert.Equal(2.85M, total.Total);

            total = TieredTotal(tieredPricingTypes.DISCOUNT, tieredPricingFeeTypes.PERCENTAGE, 10M, 1);
            // The tiered discount, 10% of 2.35, is kept unrounded as 0.235, unlike the tiered fee.
            Assert.Equal(0.235M, total.TieredDiscount);
            // With the DISCOUNT pricing type no tiered fee is charged.
            Assert.Equal(0.00M, total.TieredFee);
            Assert.Equal(2.59M, total.Total);

            total = TieredTotal(tieredPricingTypes.DISCOUNT, tieredPricingFeeTypes.FEE, 0.25M, 4);
            // With the FEE fee type the discount is 0.25 per unit: 0.25 × 4 = 1.00.
            Assert.Equal(1.00M, total.TieredDiscount);
        }

        [Fact]
        public void ToSaleItems_CopiesEachLine()
        {
            var product = new Product()
            {
                Id = 5, Code = "C5", Name = "Cola", Price = 1.50M, Fee = 0.10M, Discount = 0.20M, Deposit = 0.05M,
                Tax1 = 0.01M, TaxRate1 = 0.02M, TaxID1 = 11, Tax2 = 0.03M, TaxRate2 = 0.04M, TaxID2 = 12,
                Tax3 = 0.05M, TaxRate3 = 0.06M, TaxID3 = 13, Tax4 = 0.07M, TaxRate4 = 0.08M, TaxID4 = 14
            };
            cart.AddItem(product, "555");
            // A second scan under another barcode only raises the quantity, so one sale line
            // results with quantity 2 and barcode "555".
            cart.AddItem(product, "556");

            var sale = cart.GetShoppingCart().ToSaleItems().Single();

            // Compared as boxed objects, so each expected value must have the property's exact
            // type, int or decimal.
            Assert.Equal(
                new object[] { 2, "555", "C5", "Cola", 1.50M, 0.10M, 0.20M, 0.05M, 0.01M, 0.02M, 11, 0.03M, 0.04M, 12, 0.05M, 0.06M, 13, 0.07M, 0.08M, 14 },
                new object[] { sale.Quantity, sale.ScannedBarcode, sale.ProductCode, sale.ProductName, sale.Price, sale.Fee, sale.Discount, sale.Deposit,
                    sale.Tax1, sale.TaxRate1, sale.TaxId1, sale.Tax2, sale.TaxRate2, sale.TaxId2, sale.Tax3, sale.TaxRate3, sale.TaxId3, sale.Tax4, sale.TaxRate4, sale.TaxId4 });
        }
    }
}
