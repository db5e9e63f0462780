/*
 * A ghost with Ghost's behaviour and nothing added.
 */
using KuuLibrary;

public class GhostCrossWalk : Ghost
{
}
