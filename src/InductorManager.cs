/*
 * Per-map component whose frame update does nothing beyond calling the base update.
 */
using UnityEngine;
using Verse;

namespace PowerLogic
{
	public class InductorManager : MapComponent
	{
		public InductorManager(Map map) : base(map)
		{
		}

		public override void MapComponentUpdate()
		{
			base.MapComponentUpdate();
		}
	}
}
