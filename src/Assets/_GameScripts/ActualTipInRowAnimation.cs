using UnityEngine;

public class ActualTipInRowAnimation : MonoBehaviour
{
    public GameObject fingerBefore;
    public GameObject fingerAfter;

    public GameObject mouseBefore;
    public GameObject mouseAfter;

    // Use this for initialization
    void Start()
    {
        fingerBefore.SetActive(true);
        fingerAfter.SetActive(true);
        mouseBefore.SetActive(false);
        mouseAfter.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
