using UnityEngine;

/// <summary>
/// Holds the result of one payment attempt. A default instance means success.
/// </summary>
public class PaymentData
{
    public int code = 0; //0 -> ok, other -> error
    public string message;
}
