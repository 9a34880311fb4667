namespace PowerLogic
{
	/// <summary>
	/// How an inductor decides its draw: a fixed limit, or following its net's shortfall.
	/// </summary>
	public enum InductorMode
	{
		StaticDraw,
		AdaptiveDraw
	}
}
