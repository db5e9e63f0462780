/*
 * An empty cached behaviour with no members of its own.
 */
using UnityEngine;
using UniRx.Async;

public class TaskClothingSort : CacheBehaviour
{
}
