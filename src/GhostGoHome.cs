/*
 * Ghost cleared when the player stands inside its trigger while holding a Hat that is in use;
 * trigger enter and exit toggle the staying flag, which Update checks each frame until the ghost
 * is cleared.
 */
using UnityEngine;

public class GhostGoHome : Ghost
{
	public Door targetDoor = null;
	public Lamp targetLamp = null;
	public Interphone targetInterphone = null;
	private bool stayingPlayer = default;

	protected override void Update()
	{
		base.Update();

		if (IsCleared())
		{
			return;
		}

		if (stayingPlayer && CheckPlayerState())
		{
			Clear();
		}
	}

	private bool CheckPlayerState()
	{
		if(Player.Instance.IsHoldObj<Hat>())
		{
			if(Player.Instance.GetHoldObj<Hat>().IsUsing)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		// Only colliders carrying a Player component count; other colliders leave the flag
		// unchanged.
		if (collider.GetComponent<Player>() != null)
		{
			stayingPlayer = true;
		}
	}

	private void OnTriggerExit2D(Collider2D collider)
	{
		if (collider.GetComponent<Player>() != null)
		{
			stayingPlayer = false;
		}
	}
}
