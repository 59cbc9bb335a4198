using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	/// <summary>
	/// Инициализирует модель иконок, которая расширяет экземплярами класса Action если идет поготовка к анимации
	/// </summary>
	internal class SweetDoublesIconModelComponent : RightIconModelComponent
	{
		protected override IIconModel CreateIconModel()
		{
			// The icon scene is loaded first, so _icons is filled before the model is built.
			LoadIconScene();
			return new SweetDoublesIconModel(_icons, _soundsScene,
				NameConvention, _slotParams.ResourceConvention.AnimationName);
		}
	}
}
