/*
 * Animator state behaviour that overrides no callbacks, so attaching it to a state changes
 * nothing.
 */
using UnityEngine;

public class PlayerAnimatorBehaviour : StateMachineBehaviour
{

}
/** PlayerAnimatorBehaviour[/z] **/
