/*
 * Models a board obstacle that takes several hits. hardness counts the remaining hits, and every
 * change through the property or a hit redraws which children tagged h0 to h9 are visible.
 * ProcessExplode lowers hardness by one; on reaching zero, or when forced, it broadcasts an
 * ExplodeObject message with the obstacle's position and removes the obstacle through ItemManager.
 * Collision callbacks keep a list of touching gems whose isExplodeDistributable is true. A
 * coroutine prunes inactive objects from that list and a Shuffled message empties it, so
 * isInContectWith answers from the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Obstacle : Item, IExplodable
{
    public GameObject selector;

    private int currentHardness = 1;
    private List<GameObject> inContact = new List<GameObject>();

    public int hardness
    {
        get { return currentHardness; }
        set {
            currentHardness = value;
            visualizeHardness();
        }
    }

    public override void Start()
    {
        visualizeHardness();

        // Started by name, so StopCoroutine with the same string can end it; the coroutine itself
        // never exits.
        StartCoroutine("inactiveGemWacher");
    }

    void OnEnable()
    {
        Messenger.AddListener("Shuffled", onShuffled);
    }

    void OnDisable()
    {
        Messenger.RemoveListener("Shuffled", onShuffled);
    }

    void onShuffled()
    {
        inContact.Clear();
    }
	
    public void Select()
    {
        selector.SetActive(true);
    }

    public void Unselect()
    {
        selector.SetActive(false);
    }

    IEnumerator inactiveGemWacher()
    {
        bool allAreActive = true;
        while(true)
        {
            // Polls every 0.1 s until at least one tracked object is inactive, then rebuilds the
            // list with only the active ones. A new list is built rather than removing items while
            // the foreach is iterating.
            while(allAreActive == true)
            {
                yield return new WaitForSeconds(0.1f);

                foreach(GameObject go in inContact)
                {
                    if(!go.activeInHierarchy)
                    {
                        allAreActive = false;
                    }
                }
            }

            List<GameObject> updatedList = new List<GameObject>();
            foreach(GameObject go in inContact)
            {
                if(go.activeInHierarchy)
                {
                    updatedList.Add(go);
                }
            }
            inContact = updatedList;
            allAreActive = true;
        }
    }

    void visualizeHardness()
    {
        // Example: hardness 2 hides the children tagged h3 to h9 and shows h0, h1 and h2, so every
        // tag number up to the hardness stays visible.
        for(int i = currentHardness + 1; i < 10; i ++)
        {
            GameObject sd = gameUtils.GetChildWithTag(gameObject, "h" + i, false);
            if(sd != null)
            {
                sd.SetActive(false);
            }
        }

        for(int i = 0; i < currentHardness + 1; i ++)
        {
            GameObject sd = gameUtils.GetChildWithTag(gameObject, "h" + i, false);
            if(sd != null)
            {
                sd.SetActive(true);
            }
        }
    }
    #region IExplodable

    public void ProcessExplode( bool ForceToExplode = false )
    {
        currentHardness --;

        if(currentHardness == 0 || ForceToExplode == true)
        {
            Messenger<ExplodeData>.Broadcast("ExplodeObject", ExplodeData.InitWith("obstacle", "obstacle", new Vector2(gameObject.transform.position.x, gameObject.transform.position.y)));
            ItemManager.GetInstance().RemoveItem(gameObject);
        }
        else
        {
            visualizeHardness();
        }
    }

    public bool isInContectWith(GameObject go)
    {
        return inContact.IndexOf(go) > -1;
    }

    public bool isExplodeSensible()
    {
        return true;
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if( inContact.IndexOf(other.gameObject) < 0 )
        {
            Gem gem = other.gameObject.GetComponent<Gem>();

            if( gem != null &&  gem.isExplodeDistributable() )
            {
                inContact.Add(other.gameObject);
            }
        }
    }
    
    void OnCollisionExit2D(Collision2D other)
    {
        if( inContact.IndexOf(other.gameObject) > -1 )
        {
            inContact.Remove(other.gameObject);
        }
    }

    #endregion
}
