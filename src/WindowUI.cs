/*
 * Shows or hides its own GameObject from a serialized open flag. Setting IsOpen stores the flag
 * and activates or deactivates the object right away, and Start applies the flag set in the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowUI : MonoBehaviour
{
    [SerializeField]
    private bool isOpen;

    public bool IsOpen {
        get => isOpen;
        set
        {
            isOpen = value;
            // Every assignment reapplies the active state, even when the value is unchanged.
            OnChange();
        }
    }

    void Start()
    {
        OnChange();
    }

    void Update()
    {

    }

    public void ToggleMenu()
    {
        IsOpen = !IsOpen;
    }

    public void OpenMenu()
    {
        // Open and Close go through the property only when the state actually changes.
        if(!isOpen)IsOpen = true;
    }

    public void CloseMenu()
    {
        if(isOpen)IsOpen = false;
    }

    private void OnChange()
    {
        if(isOpen) gameObject.SetActive(true);
        else gameObject.SetActive(false);
    }
}
