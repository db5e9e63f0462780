/*
 * Lights targetLamp when the player enters the trigger and turns it off one second after the
 * player leaves, cancelling that delay if the player comes back first.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class SensorSwitcher : MonoBehaviour
{
    public Lamp targetLamp;

    /// <summary>
    /// Kept so OnEnable may resume a pending turn-off; re-entering the trigger drops it so the
    /// lamp stays lit.
    /// </summary>
    IEnumerator turnOffCoroutin;
    void OnTriggerEnter2D(Collider2D collider)
    {
        if(Player.Instance.IsMyCollider(collider)){
            if(turnOffCoroutin != null){
                StopCoroutine(turnOffCoroutin);
                turnOffCoroutin = null;
            }
            targetLamp.Show();
        }
    }

    void OnTriggerExit2D(Collider2D collider){
        // Exits are ignored while the lamp is already dark.
        if(targetLamp.IsBright == false){
            return;
        }

        if(Player.Instance.IsMyCollider(collider)){
            // An inactive object cannot start a coroutine, so the lamp is turned off at once
            // instead of after the delay.
            if(gameObject.activeInHierarchy == false){
                HideLamp();
            }else{
                turnOffCoroutin = Util.DelayAction(1f, HideLamp);
                StartCoroutine(turnOffCoroutin);
            }
        }
    }

    private void HideLamp(){
        targetLamp.Hide();
    }

    void OnDisable(){
        if(turnOffCoroutin != null){
            StopCoroutine(turnOffCoroutin);
        }
    }

    private void OnEnable()
    {
        if(turnOffCoroutin != null){
            StartCoroutine(turnOffCoroutin);
        }
    }
}
