/*
 * Public hook that plays the Tyrannosaurus sound effect as a 2D sound.
 */
using UnityEngine;

public class Tyrannosaurus : MonoBehaviour
{
	public void PlaySe()
	{
		AudioManager.gi().Play2dSe( SeList.Tyrannosaurus, 1f, 1f );
	}
}
