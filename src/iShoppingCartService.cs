/*
 * Declares the cart contract: its events, the read-only observable cart, start and stop, and
 * unit-level adding and removal.
 */
using DatabaseService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ShoppingCartService
{
    public interface iShoppingCartService
    {
        event EventHandler ShoppingCartCancelled;
        event EventHandler<string> ShoppingCartMaxAmountExceeded;
        event EventHandler<string> ShoppingCartMaxQuantityExceeded;
        event EventHandler<ShoppingCartItem> ConfirmRemoval;

        ObservableCollection<ShoppingCartItem> ShoppingCart { get; }


        void Stop();
        void Start();
        List<ShoppingCartItem> GetShoppingCart();
        bool CanCheckout();
        /// <summary>
        /// scannedBarcode has no default here, so callers going through the interface must pass it.
        /// </summary>
        void AddItem(Product product, string scannedBarcode, int slotNum = 0);
        void RemoveItem(Product product, bool confirm = true);
        void RemoveAllItem(Product product);
        void EmptyCart();
        bool HasVends();


    }
}
