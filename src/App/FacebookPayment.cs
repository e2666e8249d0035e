/*
 * Buys an item through Facebook canvas payments. pay stores the callback, calls FB.Canvas.Pay with
 * the item's graph id and quantity 1, and decodes the returned JSON text in the result handler. A
 * non-empty Error reports failure with code 1. Otherwise, a "status" of "completed" reports
 * success and an "error_code" key reports a cancel with code 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FacebookPayment : IPayment
{
    Action<PaymentData> callback;

    public void init()
    {
        App.log("FB Payment Init");
    }

    public void pay(PriceListItem item, Action<PaymentData> callback)
    {
        this.callback = callback;

        App.log("FB Payment Pay invoked");
        FB.Canvas.Pay(item.fbGraphId, "purchaseitem", 1, null, null, null, null, null, delegate (FBResult result) 
        {
            // A null Error and an empty Error both count as no error.
            if (result.Error != null && result.Error != string.Empty)
            {
                App.log("Purchase failed: " + item.fbId);
                callback(new PaymentData(){
                    code = 1,
                    message = "Purchase failed: " + item.fbId
                });
            }
            else
            {
                var dict = MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
                if( dict != null )
                {
                    if(dict.ContainsKey("status"))
                    {
                        App.log("status: " + ((string)dict["status"]));

                        if((string)dict["status"] == "completed")
                        {
                            App.log("Purchase OK: " + item.fbId);
                            callback( new PaymentData() );
                        }
                    }
                    // This check is independent of the status check, so a reply holding both a
                    // completed status and an error_code invokes the callback twice.
                    if( dict.ContainsKey("error_code") )
                    {
                        App.log("Purchase cancelled: " + item.fbId);
                        callback(new PaymentData(){
                            code = 1,
                            message = "Purchase cancelled"
                        });
                    }
                }
            }
        });
    }
}
