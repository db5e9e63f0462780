using UnityEngine;

/**************************************************
 * プレイヤーが持つアイテムがある場所に付ける
 * スクリプト
 **************************************************/
public class PlayerHoldArea : MonoBehaviour
{
	
}
/** PlayerHoldArea **/
