using RimWorld;
using Verse;

namespace PowerLogic
{
	/// <summary>
	/// A conduit paired with another power-carrying building through ITab_Entanglement; it passes
	/// power exactly while its partner is spawned and passes power itself.
	/// </summary>
	public class Building_EntangledSwitch : Building
	{
		public Building Entanglement;
		/// <summary>
		/// The building under the mouse in the tab, drawn as a preview line while trydraw is set.
		/// </summary>
		public Building previewTarget;
		public bool trydraw;
		private bool switchOn;

		public override bool TransmitsPowerNow
		{
			get { return switchOn; }
		}

		public override void Tick()
		{
			base.Tick();
			var partnerOn = Entanglement != null && Entanglement.Spawned && Entanglement.TransmitsPowerNow;
			if (partnerOn != switchOn)
			{
				switchOn = partnerOn;
				Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(PowerComp);
			}
		}

		public override void Draw()
		{
			base.Draw();
			if (trydraw && previewTarget != null && previewTarget != this)
			{
				GenDraw.DrawLineBetween(this.TrueCenter(), previewTarget.TrueCenter());
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_References.Look(ref Entanglement, "Entanglement");
		}
	}
}
