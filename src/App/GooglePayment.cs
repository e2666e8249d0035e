/*
 * Makes in-app purchases through Unibiller under a Google product id. init hooks handlers onto
 * Unibiller's static events and initialises it. pay records the caller's callback and starts a
 * purchase of GLOBALS.googleBundlePrefix plus item.googleId. Each completed, cancelled or failed
 * event is answered through that one stored callback, so only the most recent pay call hears the
 * outcome. A completed purchase also passes the event on to SendUnibillReceipt after the callback
 * has run.
 */
using UnityEngine;
using System;

public class GooglePayment : IPayment 
{
    Action<PaymentData> callback;

    public void init()
    {
        if(Resources.Load( "unibillInventory.json" ) == null)
        {
            App.log("You must define your purchasable inventory within the inventory editor!");
        }
        
        //Listen for any unibill purchase event
        Unibiller.onBillerReady += onBillerReady;
        // The handlers are added on every init call, so calling init twice makes each event reach
        // each handler twice.
        Unibiller.onTransactionsRestored += onTransactionsRestored;
        Unibiller.onPurchaseCancelled += onCancelled;
        Unibiller.onPurchaseFailed += onFailed;
        Unibiller.onPurchaseCompleteEvent += onPurchased;
        
        //Initialise Unibiller
        Unibiller.Initialise(null);
    }
    
    
    public void pay(PriceListItem item, Action<PaymentData> callback) 
    {
        this.callback = callback;
        App.log(GLOBALS.googleBundlePrefix + item.googleId);
        Unibiller.initiatePurchase(GLOBALS.googleBundlePrefix + item.googleId, string.Empty);
    }
    
    //Event fires once Unibill is initialised
    void onBillerReady(UnibillState state)
    {
        App.log("onBillerReady:" + state);
    }
    
    
    void onTransactionsRestored(bool success)
    {
        App.log("Transactions restored.");
    }
    
    
    void _onPurchased(PurchasableItem item)
    {
        App.log("Purchase OK: " + item.Id);
        App.log(string.Format("{0} has now been purchased {1} times.", item.name, Unibiller.GetPurchaseCount(item)));
        callback(new PaymentData());
    }

    void onPurchased(PurchaseEvent e)
    {
        App.log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
        callback(new PaymentData());
        Session.communicationManager.SendUnibillReceipt( e );
    }
    
    void onCancelled(PurchasableItem item)
    {
        App.log("Purchase cancelled: " + item.Id);
        // Code 1 with a fixed text marks a cancel; failure also uses code 1 but takes its message
        // from App.text.
        callback(new PaymentData(){
            code = 1,
            message = "Purchase cancelled "
        });
    }
    
    void onFailed(PurchasableItem item)
    {
        App.log("Purchase failed: " + item.Id);
        callback(new PaymentData(){
            code = 1,
            message = App.text("payment_failed_general_message")
        });
    }
}
