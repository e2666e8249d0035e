using UnityEngine;
using System.Collections;
using System;

public class PaymentManager : MonoBehaviour 
{
    private static PaymentManager _pm = null;

    IPayment ps;
    Action<PaymentData> lastCallback;
    string logMessage = string.Empty;

    void Awake()
    {
        if( _pm == null )
        {
            _pm = this;

            #if UNITY_IPHONE
            ps = new ApplePayment();
            #elif UNITY_WINDOWS        
            ps = new WindowsPayment();
            #elif UNITY_ANDROID
            ps = new GooglePayment();
            #else
            ps = new WindowsPayment();
            #endif

            ps.init();
        }
    }

    void OnDisable()
    {
        if( _pm == this )
        {
            _pm = null;
        }
    }

    // Use this for initialization
    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
    
    }

    //--- ACCESSORS

    public static PaymentManager GetInstance()
    {
        return _pm;
    }

    public void Pay( PriceListItem item, Action<PaymentData> callback )
    {
        logMessage = string.Empty;
        Application.RegisterLogCallback( HandleLog );

        this.lastCallback = callback;
        ps.pay(item, paymentCallback);
    }

    void paymentCallback( PaymentData pd )
    {
        Application.RegisterLogCallback(null);

        lastCallback(pd);
    }

    void HandleLog( string logString, string stackTrace, LogType type)
    {
        string k = "unierror";
        
        logMessage += logString + "<br>";
        
        // Store the collected log only if it's an error
        if( type == LogType.Error )
        {
            string currentLog = PlayerPrefs.GetString( k );
            currentLog += logMessage;
            
            PlayerPrefs.SetString( k, currentLog );

            Application.RegisterLogCallback(null);
        }
    }

    IEnumerator DummyPayment( Action<PaymentData> callback )
    {
        yield return new WaitForSeconds (1);
        callback(new PaymentData(){
            code = 1,
            message = "This is a test messge about payment failer. Good luck!"
        });
    }
}
