using System.Collections;

/// <summary>
/// One state of an actor's state machine: a coroutine that runs until the state changes.
/// </summary>
public delegate IEnumerator StateDelegator();
