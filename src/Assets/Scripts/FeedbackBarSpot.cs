/*
 * Forwards mouse events on one bar spot to the owning FeedbackBar as (kind, orderNum): enter 0,
 * exit 1, click-release 2, release 3. SetCallback must run before any mouse event, as FeedbackBar
 * does when it creates the spot.
 */
using UnityEngine;
using System;

public class FeedbackBarSpot : MonoBehaviour
{
    private GameObject pointer;
    private Action<int, int> callback;
    private int orderNum = 0;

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
        orderNum = num;
    }

    void OnMouseEnter()
    {
        callback(0, orderNum);
    }

    void OnMouseUpAsButton()
    {
        callback(2, orderNum);
    }

    void OnMouseUp()
    {
        callback(3, orderNum);
    }

    void OnMouseExit()
    {
        callback(1, orderNum);
    }


}
