/*
 * Wraps RotatoinSystem: it turns sector numbers into target turn fractions and re-raises its
 * sector events.
 */
using System;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodWheelController
	{
		private readonly RotatoinSystem _system;

		private readonly int _sectors;

		private readonly float _offset;

		public event Action<int> SectorChanged = delegate
		{
		};

		public RobinHoodWheelController(SceneObject wheel, int sectors, float offset = 0f)
		{
			_sectors = sectors;
			// 144 degrees becomes 144 / 360 = 0.4 of a turn.
			_offset = offset % 360f / 360f;
			_system = new RotatoinSystem(wheel, sectors);
			_system.SectorChanged += delegate(int sector)
			{
				this.SectorChanged(sector);
			};
		}

		public void Start(int acceleration, float frequency)
		{
			_system.Start(acceleration, frequency);
		}

		public void Stop(int sector, int deceleration, out int interval)
		{
			float delay;
			// Sector 7 of 10 gives 0.7 + 0.4 = 1.1, which RotatoinSystem reduces to 0.1.
			_system.Stop(deceleration, sector / (float)_sectors + _offset, out delay);
			// Adds the braking time, plus 1, to the time left before braking begins, so the caller
			// waits until the wheel has stopped.
			interval = (int)delay + 1 + deceleration;
		}
	}
}
