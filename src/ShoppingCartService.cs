/*
 * Keeps an in-memory cart with one line per product Id, each holding a unit count and a map from
 * unit position to vending slot, and prices it on demand. AddItem and RemoveItem change a line one
 * unit at a time and raise events when a configured cap is broken, when the last line goes, or
 * when a last unit needs confirmation. AddItem prices the cart through GetShoppingCartTotal after
 * every added unit, which reads fee, tax and tiered pricing settings from the configuration
 * service each call.
 */
using ConfigurationService;
using DatabaseService;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ShoppingCartService
{
    public class ShoppingCartService : iShoppingCartService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const string SERVICE_NAME = "Shopping Cart Service";
        /// <summary>
        /// Set only by the constructor; read by AddItem for the caps and passed to
        /// GetShoppingCartTotal.
        /// </summary>
        private iConfigurationService configurationService;

        /// <summary>
        /// Raised only from RemoveItem when it removes the last line without confirmation, which
        /// also happens when AddItem undoes a capped first unit; EmptyCart, Stop and RemoveAllItem
        /// never raise it.
        /// </summary>
        public event EventHandler ShoppingCartCancelled;
        public event EventHandler<string> ShoppingCartMaxAmountExceeded;
        public event EventHandler<string> ShoppingCartMaxQuantityExceeded;
        /// <summary>
        /// RemoveItem leaves the cart unchanged when it raises this, so actually removing the line
        /// is left to the handler, for example by calling RemoveItem with confirm false.
        /// </summary>
        public event EventHandler<ShoppingCartItem> ConfirmRemoval;

        /// <summary>
        /// The self-assignments in AddItem and RemoveItem raise Replace notifications here so bound
        /// views see quantity changes.
        /// </summary>
        public ObservableCollection<ShoppingCartItem> ShoppingCart { get; set; }

        public ShoppingCartService(iConfigurationService configuration)
        {
            ShoppingCart = new ObservableCollection<ShoppingCartItem>();
            configurationService = configuration;
        }
        public void Start() { }
        public void Stop()
        {
            EmptyCart();
        }
        /// <summary>
        /// ToList gives a new list, so callers can enumerate or sum it while the collection
        /// changes; the line objects are shared.
        /// </summary>
        public List<ShoppingCartItem> GetShoppingCart()
        {
            return ShoppingCart.ToList();
        }
        public bool CanCheckout()
        {
            return GetShoppingCart().Any();
        }

        /// <summary>
        /// Adds exactly one unit. A non-zero slotNum is stored under the unit's 1-based position,
        /// so adding a product three times with slots 4, 0 and 7 leaves quantity 3 and {1:4, 3:7}.
        /// The caps are checked after the unit is in, and an offending unit is taken back out.
        /// </summary>
        public void AddItem(Product product, string scannedBarcode = null, int slotNum = 0)
        {
            //check the product exists
            if (product != null)
            {
                //get the product from the cart, match on id only to make sure we don't get multiple lines for the same product
                var item = ShoppingCart.Where(i => i.Product.Id == product.Id).FirstOrDefault();

                //if the item exists, update its quantity, otherwise add a new item
                if (item == null)
                {
                    //create a dictionary
                    Dictionary<int, int> slotNumbers = new Dictionary<int, int>();

                    if (slotNum != 0)
                    {
                        //if the slot number for this item is not 0, add it to the dictionary
                        slotNumbers.Add(1, slotNum);
                    }

                    item = new ShoppingCartItem()
                    {
                        Product = product,
                        Quantity = 1,
                        ScannedBarcode = scannedBarcode,
                        SlotNumbers = slotNumbers
                    };
                    ShoppingCart.Add(item);

                }
                else
                {
                    item.Quantity++;

                    if (slotNum != 0)
                    {
                        // RemoveItem drops the key equal to Quantity before decrementing, so every
                        // key stays at or below Quantity.
                        item.SlotNumbers.Add(item.Quantity, slotNum);
                    }

                    // ShoppingCartItem raises no property notifications, so without this
                    // self-assignment the collection would report nothing for the quantity change.
                    ShoppingCart[ShoppingCart.IndexOf(item)] = item;

                }

                // A cap of 0 turns it off. The amount cap is compared with the full Total, so
                // deposits, taxes and tiered fees count. The undo goes through RemoveItem without
                // confirmation: a unit that was a new line removes the line, and if that empties
                // the cart ShoppingCartCancelled fires before the exceeded event.
                decimal shoppingCartMaxAmount = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXAMOUNT, 0.00M);
                decimal shoppingCartMaxQuantity = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXQUANTITY, 0.00M);

                //check if we are over the configured max
                if (shoppingCartMaxAmount > 0.00M && GetShoppingCart().GetShoppingCartTotal(configurationService).Total > shoppingCartMaxAmount)
                {
                    //remove the item that was just added
                    RemoveItem(product, false);

                    //fire the max event
                    ShoppingCartMaxAmountExceeded?.Invoke(this, "Adding item causes cart to exceed maximum amount of " + shoppingCartMaxAmount.ToString("c"));
                    //exit
                    return;
                }

                // Example: cap 5 with 5 units in the cart; the new unit makes 6, so one unit and
                // its slot entry come off again, leaving 5, and the event fires.
                if (shoppingCartMaxQuantity > 0.00M && GetShoppingCart().Sum(x => x.Quantity) > shoppingCartMaxQuantity)
                {
                    // Undoes the single unit just added by going through the normal removal path,
                    // without asking for confirmation.
                    RemoveItem(product, false);
                    ShoppingCartMaxQuantityExceeded?.Invoke(this, $@"Adding item causes cart to exceed maximum quantity of {shoppingCartMaxQuantity}");
                    return;
                }

                logger.Info($@"{SERVICE_NAME} - Added ({product?.Name} x 1) to the cart, the current quantity in cart is: {item.Quantity}");
            }
            else
            {
                logger.Error("Shopping Cart Service - Attempted to add NULL product to cart");
            }
        }

        /// <summary>
        /// Takes one unit off the product's line. With more than one unit the line shrinks; with
        /// one unit it is removed when confirm is false, or passed to ConfirmRemoval and kept when
        /// confirm is true. An unknown product changes nothing.
        /// </summary>
        public void RemoveItem(Product product, bool confirm = true)
        {
            if(product != null)
            {
                var item = ShoppingCart.Where(i => i.Product.Id == product.Id).FirstOrDefault();

                if(item != null)
                {
                    if (item.Quantity <= 1)
                    {
                        if (!confirm)
                        {
                            ShoppingCart.Remove(item);

                            if (ShoppingCart.Count == 0)
                            {
                                logger.Warn($@"Last item from cart removed - firing Cancelled event");
                                ShoppingCartCancelled?.Invoke(this, new EventArgs());
                            }
                        }
                        else
                        {
                            ConfirmRemoval?.Invoke(this, item);
                        }

                    }
                    else
                    {
                        // The slot of the unit taken off goes with it.
                        item.SlotNumbers.Remove(item.Quantity);
                        // Example: quantity 3 with {1:4, 3:7} becomes 2 with {1:4}; the next call
                        // removes absent key 2, which does nothing, and leaves quantity 1.
                        item.Quantity--;
                        ShoppingCart[ShoppingCart.IndexOf(item)] = item;
                    }


                }

                // Logged for every non-null product, including when no line matched (the quantity
                // prints empty) or only confirmation was requested.
                logger.Info($@"{SERVICE_NAME} - Removed ({product?.Name} x 1) from the cart, the current quantity is {item?.Quantity}");
            }
            else
            {
                logger.Error("Shopping Cart Service - Attempted to remove NULL product from cart");
            }
        }

        /// <summary>
        /// Drops the whole line whatever its quantity, without confirmation and without
        /// ShoppingCartCancelled even if the cart becomes empty.
        /// </summary>
        public void RemoveAllItem(Product product)
        {

            var item = ShoppingCart.Where(i => i.Product.Id == product.Id).FirstOrDefault();

            if (item != null)
            {
                ShoppingCart.Remove(item);
                logger.Info($"Shopping Cart Service - Removed all quantity of {product?.Name} from the cart");
            }
            else
            {
                logger.Error("Shopping Cart Service - Attempted to remove non-existant product from cart");
            }
        }

        /// <summary>
        /// Clear raises one Reset notification rather than a removal per line.
        /// </summary>
        public void EmptyCart()
        {
            ShoppingCart.Clear();
            logger.Info("Shopping Cart Service - ShoppingCart has been emptied");
        }

        //Return true if any items have a valid slot number (greater than zero)
        public bool HasVends()
        {
            // A line whose map is empty or holds only negative values does not count; AddItem
            // stores any non-zero slot.
            return ShoppingCart.Any(x => x.SlotNumbers.Any(y => y.Value > 0));
        }

    }

    /// <summary>
    /// SlotNumbers maps a 1-based unit position to the slot given for that unit; units added with
    /// slot 0 have no entry, so the map can be shorter than Quantity.
    /// </summary>
    public class ShoppingCartItem
    {
        public Product Product { get; set; }
        public int Quantity { get; set; }
        public string ScannedBarcode { get; set; }
        public Dictionary<int, int> SlotNumbers { get; set; }
        public ShoppingCartItem()
        {
            SlotNumbers = new Dictionary<int, int>();
        }
    }

    /// <summary>
    /// Filled by GetShoppingCartTotal and all zero for an empty cart. TieredDiscount is computed
    /// there but not subtracted from Total.
    /// </summary>
    public class ShoppingCartTotal
    {
        public int TotalItems { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TotalProducts { get; set; }
        public decimal TotalDiscounts { get; set; }
        public decimal TotalDeposits { get; set; }
        public decimal TotalFees { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal TaxRate { get; set; }
        public bool MultipleTaxRates { get; set; }
        public decimal TieredFee { get; set; }
        public decimal TieredFeeTaxes { get; set; }
        public decimal TieredDiscount { get; set; }
        public decimal Total { get; set; }
    }
    
    public static class ShoppingCartExtension
    {
        /// <summary>
        /// Copies per-unit product values and the line quantity in cart order; slot numbers are not
        /// carried over.
        /// </summary>
        public static List<SaleItem> ToSaleItems (this List<ShoppingCartItem> shoppingCart)
        {
            return shoppingCart.Select(x => new SaleItem()
            {
                Quantity = x.Quantity,
                ScannedBarcode = x.ScannedBarcode,
                Deposit = x.Product.Deposit,
                Discount = x.Product.Discount,
                Fee = x.Product.Fee,
                Price = x.Product.Price,
                ProductCode = x.Product.Code,
                ProductName = x.Product.Name,
                Tax1 = x.Product.Tax1,
                TaxRate1 = x.Product.TaxRate1,
                TaxId1 = x.Product.TaxID1,
                Tax2 = x.Product.Tax2,
                TaxRate2 = x.Product.TaxRate2,
                TaxId2 = x.Product.TaxID2,
                Tax3 = x.Product.Tax3,
                TaxRate3 = x.Product.TaxRate3,
                TaxId3 = x.Product.TaxID3,
                Tax4 = x.Product.Tax4,
                TaxRate4 = x.Product.TaxRate4,
                TaxId4 = x.Product.TaxID4

            }).ToList();
        }

        /// <summary>
        /// Tax rates act as fractions (0.08 for 8%) on price plus fee minus discount, never on
        /// deposits. Total is products plus deposits plus any tiered fee plus taxes, with taxes
        /// rounded once to 2 places, midpoint away from zero. An empty cart skips all arithmetic.
        /// </summary>
        public static ShoppingCartTotal GetShoppingCartTotal(this List<ShoppingCartItem> shoppingCart, iConfigurationService configuration)
        {
            //instantiate the total
            ShoppingCartTotal total = new ShoppingCartTotal();

            //get the tiered pricing settings
            var tieredPricingFee = configuration.GetValue(SettingNames.TIEREDPRICING_TIEREDPRICINGFEE, 0.00M);
            // With these defaults tiered pricing is off, since type NONE matches neither branch
            // below.
            var tieredPricingFeeType = configuration.GetValue(SettingNames.TIEREDPRICING_TIEREDPRICINGFEETYPE, tieredPricingFeeTypes.FEE);
            var tieredPricingType = configuration.GetValue(SettingNames.TIEREDPRICING_TIEREDPRICINGTYPE, tieredPricingTypes.NONE);


            if (shoppingCart.Any())
            {
                total.TotalItems = shoppingCart.Sum(x => x.Quantity);
                // Example: Price 2.00, Fee 0.10, Discount 0.20, Deposit 0.05, TaxRate1 0.08, other
                // rates 0, Quantity 3 gives TotalProducts 5.70, SubTotal 6.00, discounts 0.60,
                // fees 0.30, deposits 0.15, taxes 0.456 and Total 5.85 before tiered pricing and
                // taxes.
                total.TotalProducts = shoppingCart.Sum(x => (x.Product.Price + x.Product.Fee - x.Product.Discount) * x.Quantity);
                total.SubTotal = shoppingCart.Sum(x => x.Product.Price * x.Quantity);
                total.TotalDiscounts = shoppingCart.Sum(x => x.Product.Discount * x.Quantity);
                total.TotalFees = shoppingCart.Sum(x => x.Product.Fee * x.Quantity);
                total.TotalDeposits = shoppingCart.Sum(x => x.Product.Deposit * x.Quantity);
                total.TotalTaxes += shoppingCart.Sum(x => (x.Product.Price + x.Product.Fee - x.Product.Discount) * x.Product.TaxRate1 * x.Quantity);
                total.TotalTaxes += shoppingCart.Sum(x => (x.Product.Price + x.Product.Fee - x.Product.Discount) * x.Product.TaxRate2 * x.Quantity);
                total.TotalTaxes += shoppingCart.Sum(x => (x.Product.Price + x.Product.Fee - x.Product.Discount) * x.Product.TaxRate3 * x.Quantity);
                total.TotalTaxes += shoppingCart.Sum(x => (x.Product.Price + x.Product.Fee - x.Product.Discount) * x.Product.TaxRate4 * x.Quantity);
                total.Total = total.TotalProducts + total.TotalDeposits;

                //if tiered pricing fee is positive and tiered pricing type is FEE (meaning add a fee)
                if (tieredPricingFee > 0.00M && tieredPricingType == tieredPricingTypes.FEE)
                {
                    //if fee type is fee, just add it once per item
                    if(tieredPricingFeeType == tieredPricingFeeTypes.FEE)
                    {
                        // Continuing the example with a flat fee of 0.25: TieredFee 0.75,
                        // TieredFeeTaxes 0.06, taxes 0.516 and Total 6.60; rounding taxes to 0.52
                        // makes the final Total 7.12.
                        total.TieredFee = shoppingCart.Sum(x => tieredPricingFee * x.Quantity);
                        shoppingCart.ForEach(x => total.TieredFeeTaxes += (tieredPricingFee * x.Product.TaxRate1 * x.Quantity) + (tieredPricingFee * x.Product.TaxRate2 * x.Quantity) + (tieredPricingFee * x.Product.TaxRate3 * x.Quantity) + (tieredPricingFee * x.Product.TaxRate4 * x.Quantity));
                        total.TotalFees += total.TieredFee;
                        total.TotalTaxes += total.TieredFeeTaxes;
                        total.Total += total.TieredFee;
                    }

                    if(tieredPricingFeeType == tieredPricingFeeTypes.PERCENTAGE)
                    {
                        // The percentage applies to Price only and is rounded per line, while its
                        // taxes wait for the final rounding; a setting of 10 on the example gives
                        // 0.60 and 0.048.
                        total.TieredFee = shoppingCart.Sum(x => Math.Round((x.Product.Price * (tieredPricingFee / 100) * x.Quantity), 2, MidpointRounding.AwayFromZero));
                        shoppingCart.ForEach(x => total.TieredFeeTaxes += (x.Product.Price * (tieredPricingFee / 100) * x.Product.TaxRate1 * x.Quantity) + (x.Product.Price * (tieredPricingFee / 100) * x.Product.TaxRate2 * x.Quantity) + (x.Product.Price * (tieredPricingFee / 100) * x.Product.TaxRate3 * x.Quantity) + (x.Product.Price * (tieredPricingFee / 100) * x.Product.TaxRate4 * x.Quantity));
                        total.TotalFees += total.TieredFee;
                        total.TotalTaxes += total.TieredFeeTaxes;
                        total.Total += total.TieredFee;
                    }
                    
                }

                //if tiered pricing fee is positive and tiered pricing type is discount - ie per item discount
                if (tieredPricingFee > 0.00M && tieredPricingType == tieredPricingTypes.DISCOUNT)
                {
                    // The same flat and percentage formulas as the fee, unrounded, setting only
                    // TieredDiscount.
                    if(tieredPricingFeeType == tieredPricingFeeTypes.FEE)
                    {
                        total.TieredDiscount = shoppingCart.Sum(x => tieredPricingFee * x.Quantity);

                    }
                    if(tieredPricingFeeType == tieredPricingFeeTypes.PERCENTAGE)
                    {
                        total.TieredDiscount = shoppingCart.Sum(x => (x.Product.Price * (tieredPricingFee / 100)) * x.Quantity);

                    }
                }

                //round the total taxes to 2 decimal places
                total.TotalTaxes = Math.Round(total.TotalTaxes, 2, MidpointRounding.AwayFromZero);

                //add the total taxes to the total
                total.Total += total.TotalTaxes;
            }

            return total;
        }
    }
}
