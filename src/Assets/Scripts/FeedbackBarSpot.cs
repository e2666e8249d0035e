using UnityEngine;
using System;

public class FeedbackBarSpot : MonoBehaviour
{
    private GameObject pointer;
    private Action<int, int> callback;
    private int onum = 0;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetCallback(Action<int, int> cb)
    {
        callback = cb; 
    }

    public void SetOrderNum(int num)
    {
        onum = num;
    }

    void OnMouseEnter()
    {
        callback(0, onum);
    }

    void OnMouseUpAsButton()
    {
        callback(2, onum);
    }

    void OnMouseUp()
    {
        callback(3, onum);
    }

    void OnMouseExit()
    {
        callback(1, onum);
    }


}
