// Stands in for CodeStage's Advanced FPS Counter: a plain component that holds the readings and
// settings src/ touches. Instance is the live component, null when none is in the scene.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public class FPSCounterData { public int lastValue, lastAverageValue, lastMinimumValue, lastMaximumValue; }
	public class MemoryCounterData { public bool PreciseValues; public long lastTotalValue, lastAllocatedValue, lastMonoValue; }
	public class DeviceInfoCounterData { public string lastValue = string.Empty; }

	public class AFPSCounter : MonoBehaviour
	{
		public static AFPSCounter Instance { get; private set; }

		public FPSCounterData fpsCounter = new FPSCounterData();
		public MemoryCounterData memoryCounter = new MemoryCounterData();
		public DeviceInfoCounterData deviceInfoCounter = new DeviceInfoCounterData();
		public bool ForceFrameRate;
		public int ForcedFrameRate = -1;

		void Awake() { Instance = this; }
		void OnDestroy() { if (Instance == this) Instance = null; }
	}
}
