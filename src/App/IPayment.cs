/*
 * Payment backend: init prepares it; pay takes a price-list item and a PaymentData callback.
 */
using System;

public interface IPayment
{
    void init();
    void pay(PriceListItem item, Action<PaymentData> callback);
}
