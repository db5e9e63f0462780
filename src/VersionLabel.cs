/*
 * Writes "Version " followed by Application.version into the attached Text when the component
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionLabel : CacheBehaviour
{
    [SerializeField, Me(true)]
    private Text mText;

    void Start()
    {
        mText.text = "Version " + Application.version;
    }

}
