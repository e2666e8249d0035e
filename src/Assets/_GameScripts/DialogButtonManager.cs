using UnityEngine;

public class DialogButtonManager : MonoBehaviour
{
    public string type;
    public GameObject parentDialog;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnMouseUpAsButton()
    {
        IDialog p = parentDialog.GetComponent(typeof(IDialog)) as IDialog;
        p.ButtonClicked(type);
    }
}
