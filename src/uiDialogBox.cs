using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Display simple messages on the UI
/// </summary>
public class uiDialogBox : MonoBehaviour
{
    public Text message;

    public void setMessage(string txt)
    {
        message.text = txt;
    }

    /// <summary>
    /// Showing and closing toggle the whole GameObject, children included.
    /// </summary>
    public void show()
    {
        gameObject.SetActive(true);
    }

    public void close()
    {
        gameObject.SetActive(false);
    }
}
