/// <summary>
/// What EventManager hands to a listener: the data given to dispatchEvent, and which listener is
/// being called, so that removeEventListener(e) removes the running one.
/// </summary>
public class ZEvent
{
	public object _data;

	internal string _type;
	internal object _listener;

	public ZEvent(object data = null)
	{
		_data = data;
	}
}
