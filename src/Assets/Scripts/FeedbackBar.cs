/*
 * Rating bar made of evenly spaced clickable spots, with a pointer that follows the mouse while
 * dragging. Start builds the spots, each with a trigger collider and a callback into this bar, and
 * places the pointer at defaultPos. Mouse events from the spots move the pointer and commit
 * currentPos, and isSet is marked on release.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeedbackBar : MonoBehaviour
{
    public string type;
    public GameObject pointerPrefab;
    public Transform startPoint;
    public Transform endPoint;
    public int defaultPos = 5;
    public float height;
    public int steps = 10;
    public GameObject spotPrefab;

    public int currentPos;
    int cursorOverNum = 0;
    public bool isSet;
    List<GameObject> spots = new List<GameObject>();

    private bool isDragging;
    private GameObject pointer;

    void Start()
    {
        currentPos = defaultPos;
        createBar();

        pointer = (GameObject)Instantiate(pointerPrefab);
        pointer.transform.parent = gameObject.transform;
        pointerTo(currentPos);
    }

    private void createBar()
    {
        float betweenPoints = endPoint.transform.localPosition.x - startPoint.transform.localPosition.x;
        // Spots span start to end inclusive: 10 steps between x 0 and 4.5 give a width of 0.5 and
        // spots at 0, 0.5 … 4.5. steps must be at least 2.
        float spotWidth = betweenPoints / (steps-1);

        Vector3 start = startPoint.transform.localPosition;
        
        
        for (int i = 0; i < steps; i++)
        {
            GameObject spot = (GameObject)Instantiate(spotPrefab);
            spot.transform.parent = gameObject.transform;

            spot.transform.localPosition
                = new Vector3(start.x + spotWidth*i, start.y, start.z);

            spot.GetComponent<FeedbackBarSpot>().SetOrderNum(i);
            spot.GetComponent<FeedbackBarSpot>().SetCallback(callback);

            BoxCollider2D boxCollider = spot.gameObject.AddComponent<BoxCollider2D>();

            // Each collider is one spot width wide, so neighbouring colliders meet edge to edge.
            boxCollider.size = new Vector2(spotWidth, height);
            boxCollider.isTrigger = true;

            spots.Add(spot);
        }

    }

    /// <summary>
    /// kind 0 is enter, 1 exit, 2 click and 3 release. While dragging, hovering moves the pointer
    /// and leaving returns it to currentPos. 2 starts dragging and 3 ends it, and both commit the
    /// last spot hovered while dragging.
    /// </summary>
    void callback(int kind, int orderNum) {

        if (kind == 0) {
            if (isDragging) {
                pointer.SetActive(true);
                cursorOverNum = orderNum;
                pointerTo(orderNum);
            }
        } else if (kind == 1) {
            if (isDragging) {
                pointerTo(currentPos);
            }
        } else if (kind == 2) {
            isDragging = true;
            currentPos = cursorOverNum;
        } else if (kind == 3) {
            currentPos = cursorOverNum;
            isDragging = false;
            isSet = true;
        }
    }

    private void pointerTo(int num) {
        // num must lie between 0 and steps - 1, and this includes defaultPos.
        pointer.transform.localPosition = spots[num].transform.localPosition;
    }

    void Update()
    {

    }

}
