using UnityEngine;

/// <summary>
/// Base of the game's manager components: one instance per type, kept across scene loads. The first
/// use of instance finds the existing component or creates an object named after the type to hold
/// it; a second component of the same type is removed when it wakes.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(T)) as T;
				if (_instance == null)
					CreateSingleton(string.Empty);
			}
			return _instance;
		}
		protected set { _instance = value; }
	}

	/// <summary>
	/// Creates the instance now unless one exists. An empty name names the object after the type.
	/// </summary>
	public static T CreateSingleton(string name)
	{
		if (_instance == null)
		{
			GameObject go = new GameObject(string.IsNullOrEmpty(name) ? typeof(T).Name : name);
			go.AddComponent<T>();	// Awake sets _instance
		}
		return _instance;
	}

	protected virtual void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(this);
			return;
		}
		_instance = (T)this;
		DontDestroyOnLoad(gameObject);
		Initialize();
	}

	/// <summary>
	/// Runs once, from Awake, on the instance that is kept.
	/// </summary>
	protected virtual void Initialize()
	{
	}
}
