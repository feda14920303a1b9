namespace MilaLio.Modules
{
	/// <summary>
	/// jaký strop má udané datum
	/// </summary>
	public enum ValueType { UnsetValue, Now, Nearest, Custom }
}
