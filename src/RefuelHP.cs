/// <summary>
/// How much HP a revived actor gets back: Full refills it; Retain keeps what is left and adds 30%
/// of MaxHP, or gives 10% to an actor that was out.
/// </summary>
public enum RefuelHP
{
    Full,
    Retain,
}
