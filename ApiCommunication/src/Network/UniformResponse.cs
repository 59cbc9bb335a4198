namespace ApiCommunication.Network
{
	/// <summary>
	/// Класс, представляющий универсальный ответ, получаемый от сервера.
	/// Ответ всегда возвращается в виде объекта __dto_metaname_UniformResponse__,
	/// внутри которого содержится успешный ответ или информация об ошибке.
	/// </summary>
	/// <typeparam name="T">Тип объекта, возвращаемого сервером в случае успешного выполнения команды.</typeparam>
    public class UniformResponse<T>
    {
	    /// <summary>
	    /// Конструктор, используемый для неудачного ответа.
	    /// </summary>
	    /// <param name="errorCode">Код ошибки, полученный от сервера.</param>
	    public UniformResponse(long errorCode)
	    {
		    ErrorCode = errorCode;
		    IsSuccessful = false;
	    }

	    /// <summary>
	    /// Failure that still carries data from the server; IsSuccessful is false even when the
	    /// code is zero.
	    /// </summary>
	    public UniformResponse(T data, long errorCode)
		{
			Data = data;
			ErrorCode = errorCode;
			IsSuccessful = false;
		}

	    /// <summary>
	    /// Конструктор, используемый для удачного ответа.
	    /// </summary>
	    /// <param name="data">Данные, полученные от сервера.</param>
	    public UniformResponse(T data)
	    {
		    // ErrorCode is left at its default of 0 for success.
		    Data = data;
		    IsSuccessful = true;
	    }

	    /// <summary>
	    /// Данные, полученные от сервера.
	    /// </summary>
		public T Data { get; private set; }

	    /// <summary>
	    /// Успешен ли ответ.
	    /// </summary>
        public bool IsSuccessful { get; private set; }

		/// <summary>
	    /// Код ошибки, полученный от сервера. Всегда 0 в случае успешного ответа/
	    /// </summary>
		public long ErrorCode { get; private set; }
    }
}
