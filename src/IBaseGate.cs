namespace PowerLogic
{
	/// <summary>
	/// What sockets and inverters look for on a neighbouring thing when they are built: a gate that
	/// can take them as an input or as its inverter.
	/// </summary>
	public interface IBaseGate
	{
		bool AddInput(Building_InputSocket Input);

		bool AddNot(Building_NotInverter notgate);
	}
}
