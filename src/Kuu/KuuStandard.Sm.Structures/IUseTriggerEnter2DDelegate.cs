namespace KuuStandard.Sm.Structures
{
    /// <summary>
    /// Marks an owner whose OnTriggerEnter2D drives its state machine.
    /// </summary>
    public interface IUseTriggerEnter2DDelegate
    {
    }
}
