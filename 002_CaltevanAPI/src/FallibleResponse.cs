namespace Caltevan.API
{
	/// <summary>
	/// Generalized response for functions which may fail. 
	/// If the Error is null, then the function succeeded.
	/// </summary>
	public class FallibleResponse
	{
		/// <summary>
		/// Null means success; a failed reply carries a non-null Error and leaves any Response at
		/// its default.
		/// </summary>
		public string Error;
	}

	/// <summary>
	/// Specific instance of <see cref="FallibleResponse"/> with a specific response value type.
	/// </summary>
	/// <typeparam name="T">The type of the response value of the function.</typeparam>
	public class FallibleResponse<T> : FallibleResponse
	{
		/// <summary>
		/// The response value of the function.
		/// </summary>
		public T Response;

		/// <summary>
		/// Lets a method return a bare T, giving Error null, so the reply reads as success.
		/// </summary>
		public static implicit operator FallibleResponse<T>(T item) => new FallibleResponse<T>
		{
			Response = item
		};
	}
}
