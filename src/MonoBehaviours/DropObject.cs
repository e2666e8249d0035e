/*
 * Turns a drop item that touches a sensor into an "ExplodeObject" broadcast, then removes the item
 * through the item manager.
 */
using UnityEngine;
public class DropObject : Item
{
    public override void Start()
    {
        base.Start();
    }

    void Update()
    {
    }

    public void inContactWithSensor()
    {
        // The position is read before the item is removed, and the z coordinate is dropped so it
        // fits the 2D explosion data.
        Messenger<ExplodeData>.Broadcast("ExplodeObject", ExplodeData.InitWith("drop", this.kind, new Vector2(this.gameObject.transform.position.x, this.gameObject.transform.position.y)));

        // CALL REMOVE ITEM
        ItemManager.GetInstance().RemoveItem(this.gameObject);
    }

}
