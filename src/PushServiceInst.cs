/*
 * Holds the push service set by InitInstance; Get returns null until that runs.
 */
using UnityEngine;

public class PushServiceInst
{
	private static PushServiceInterface instance;

    public static string push_device_token = string.Empty;

	public	static void	InitInstance()
	{
        instance = PushGoogle.InitInstance();
	}
	public	static PushServiceInterface Get()
	{
		return instance;
	}
}
