namespace SMEditor.App.AutoGenerate
{
	public enum ExecuteType
	{
		/// <summary>
		/// чистый стейт
		/// </summary>
		State ,
		/// <summary>
		/// динамический
		/// </summary>
		DynamicAction,
		/// <summary>
		/// пустой
		/// </summary>
		EmptyAction,
		/// <summary>
		/// умеет создавать не динамический стейт
		/// у которого меняется только состояние(меняется описываемый объект внутри делегата)
		/// </summary>
		PropertyAction,
		/// <summary>
		/// умеет создавать стейт у которого обработчик генерируется как часть конечного автомата.
		/// </summary>
		LinkedState
		
	}
}
