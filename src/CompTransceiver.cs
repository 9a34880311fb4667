using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using Verse;
using Verse.Sound;
using UnityEngine;

namespace PowerLogic
{
	/// <summary>
	/// Holds the static textures and overlay material loaded below, so they must be created on the
	/// main thread at startup.
	/// </summary>
	[StaticConstructorOnStartup]
	public class CompTransceiver : ThingComp
	{
		/// <summary>
		/// -1 means no channel set; CheckValidChannel moves an out-of-range value to MinChannel on
		/// spawn and load.
		/// </summary>
		protected int channel = -1;
		/// <summary>
		/// -1 means the second channel follows the first; displays and WantChannel2 fall back to
		/// channel.
		/// </summary>
		protected int channel2 = -1;
		protected ResearchProjectDef multichannel;
		private List<ThingWithComps> Transmitters = new List<ThingWithComps>();
		protected int wantchannel = -1;
		protected int wantchannel2 = -1;
		/// <summary>
		/// Starts at 20 so the first tick after spawn or load runs a receive check at once instead
		/// of waiting 20 ticks.
		/// </summary>
		protected int currenttick = 20;
		public bool ReceivingSig = false;
		public bool SendingSig_ = false;
		public ThingWithComps SignalOrigin;
		public ThingWithComps SignalBounceOrigin;

		//this method checkst both channels of both transceivers against each other.
		public bool ChannelMatch(CompTransceiver otherTransceiver)
		{
			// The second channel only takes part once the multichannel research is finished;
			// before that only the first channels are compared.
			if (this.channel != -1 && this.channel == otherTransceiver.channel)
				return true;
			if (multichannel != null && multichannel.IsFinished)
			{
				//-1 is default or current channel.
				if ((this.channel != -1 && this.channel == otherTransceiver.channel2) ||
					(this.channel2 != -1 && (this.channel2 == otherTransceiver.channel
											 || this.channel2 == otherTransceiver.channel2)))
					return true;
			}
			return false;
		}

		//This allows for 0 to grab the last-known channel (+1 to limits), and whatever is assigned UP the strict limits.
		protected int WantChannel
		{
			get { return this.wantchannel; }
			set
			{
				// With no pending choice, 0 and -2 are what ++ and -- produce from -1, so they are
				// turned into one step up or down from the live channel.
				if (wantchannel == -1 && value == 0)
					value = channel + 1;
				if (wantchannel == -1 && value == -2)
					value = channel - 1;
				// Out-of-range values are dropped silently, so the buttons stop at MinChannel and
				// MaxChannel instead of wrapping.
				if (value >= this.Props.MinChannel && value <= this.Props.MaxChannel)
				{
					this.wantchannel = value;
					ThrowCurrentText(value);
					//needs to be done as well, because we need an instant update of the "blue pinniball bumpers"
					this.parent.Map.mapDrawer.MapMeshDirty(parent.Position, MapMeshFlag.Things);

				}
			}
		}

		//ditto
		protected int WantChannel2
		{
			get { return wantchannel2; }
			set
			{
				// Steps from the live second channel, or from the first when the second is unset,
				// matching what the inspect string shows.
				var channel = this.channel2;
				if (this.channel2 == -1)
					channel = this.channel;
				if (wantchannel2 == -1 && value == 0)
					value = channel + 1;
				if (wantchannel2 == -1 && value == -2)
					value = channel - 1;
				if (value >= Props.MinChannel && value <= Props.MaxChannel)
				{
					this.wantchannel2 = value;
					ThrowCurrentText(value);
					//needs to be done as well, because we need an instant update of the "blue pinniball bumpers"
					this.parent.Map.mapDrawer.MapMeshDirty(parent.Position, MapMeshFlag.Things);
				}
			}
		}

		public bool WantsChannelFlick
		{
			get
			{
				if (wantchannel != -1 &&
					wantchannel != channel)
					return true;
				// Throws if the research def was not found, since multichannel is dereferenced
				// without a null check here.
				if (multichannel.IsFinished)
				{
					if (wantchannel2 != -1)
					{
						// An unset second channel is compared against the first channel, because
						// that is its effective value.
						if ((this.channel2 == -1 && this.wantchannel2 != this.channel) ||
						(this.channel2 != -1 && this.wantchannel2 != this.channel2))
							return true;
					}
				}
				return false;
			}
		}

		public bool SendingSig
		{
			get { return this.SendingSig_; }
			set
			{
				// Only senders change state; a receiver's SendingSig stays false whatever is
				// assigned.
				if (this.Props.SignalSender && value != this.SendingSig_)
				{
					if (value == false)
					{
						// Clearing the origins when sending stops lets receivers see the signal as
						// gone on their next check.
						SignalOrigin = null;
						SignalBounceOrigin = null;
					}
					this.SendingSig_ = value;
				}
			}
		}


		/// <summary>
		/// Skips the SendingSig setter so the origins are set even if the comp is already sending.
		/// </summary>
		public void SendSigAsOrigin()
		{
			if (!Props.SignalSender)
				return;

			this.SendingSig_ = true;
			this.SignalOrigin = this.parent;
			this.SignalBounceOrigin = this.parent;
		}

		public override void PostDrawExtraSelectionOverlays()
		{
			base.PostDrawExtraSelectionOverlays();
			// 24 cells is the same range used by AddThisAsTransmitter, FindTransmitters and
			// FlickChannel, so the ring matches the real link range.
			GenDraw.DrawRadiusRing(parent.Position, 24f);
			List<IntVec3> matchedList = new List<IntVec3> { };//able to broadcast and signal arrives
			List<IntVec3> pendingList = new List<IntVec3> { };//able to broadcast, receiver has other stuff to attend to
			List<IntVec3> unmatchedList = new List<IntVec3> { };//transmitting, but receiver cannot listen.
			//receiver needs to be:
			//within visual,
			//have the receiver comp(since we are a transmitter type),
			//have the same channel(and later, adhere to the extra channel)
			foreach (var current in
				from el in this.parent.Map.listerBuildings.allBuildingsColonist.Where(el => el.Position.InHorDistOf(parent.Position, 24f) && el.GetComp<CompTransceiver>() != null && el != parent)
				select el.GetComp<CompTransceiver>())
			{
				// Only pairs where one side can send and the other can receive are marked.
				if ((Props.SignalSender && current.Props.SignalReceiver) || (Props.SignalReceiver && current.Props.SignalSender))
				{
					if (ChannelMatch(current) && !current.WantsChannelFlick)
						matchedList.Add(current.parent.Position);
					else if (!current.WantsChannelFlick)
						unmatchedList.Add(current.parent.Position);
					else
						pendingList.Add(current.parent.Position);
				}
			}
			// The matched list is drawn green, the unmatched red, and pending changes blue.
			GenDraw.DrawFieldEdges(matchedList, ColorLibrary.Green);
			GenDraw.DrawFieldEdges(unmatchedList, ColorLibrary.Red);
			GenDraw.DrawFieldEdges(pendingList, ColorLibrary.Blue);
		}

		public static readonly Texture2D ChannelUp = ContentFinder<Texture2D>.Get("PowerLogic/ChannelUp");
		public static readonly Texture2D ChannelDown = ContentFinder<Texture2D>.Get("PowerLogic/ChannelDown");

		public CompProperties_Transceiver Props => (CompProperties_Transceiver)props;

		private static readonly Material ChannelFlick = MaterialPool.MatFrom("PowerLogic/FlickChannel", ShaderDatabase.MetaOverlay);

		public void AddThisAsTransmitter()
		{
			// Lazily resolved here because this can run before PostSpawnSetup on another comp has
			// set it.
			if (multichannel == null)
				multichannel = DefDatabase<ResearchProjectDef>.AllDefsListForReading.FirstOrDefault(x => x.defName == "PowerLogicRemotesMultiChannel");
			//need to:
			//go through all buildings in the colony
			//pick out the ones with a SignalReceiver = true
			//that have the same channels
			//check if they know we exist: are in the Transmitters list
			//if not, add us to their Transmitters list
			foreach (var current in from el in this.parent.Map.listerBuildings.allBuildingsColonist.Where(el => el.GetComp<CompTransceiver>() != null && el.GetComp<CompTransceiver>().Props.SignalReceiver && el != parent)
									where el.Position.InHorDistOf(parent.Position, 24f) && ChannelMatch(el.GetComp<CompTransceiver>())
			select el.GetComp<CompTransceiver>())
			{
				// The Any check keeps repeated calls from adding the same sender twice to a
				// receiver's list.
				if (current != this && !current.Transmitters.Any(x => x == parent))
				{
					current.Transmitters.Add(parent);
				}
			}
		}
		public void FindTransmitters()
		{
			if (multichannel == null)
				multichannel = DefDatabase<ResearchProjectDef>.AllDefsListForReading.FirstOrDefault(x => x.defName == "PowerLogicRemotesMultiChannel");
			// Rebuilt from scratch, so senders that moved off our channels or out of range are
			// dropped.
			Transmitters.Clear();
			//need to:
			//go through all buildings in the colony
			//pick out the ones with a SignalSender = true
			//that have the same channels
			foreach (var current in from el in this.parent.Map.listerBuildings.allBuildingsColonist.Where(el => el.GetComp<CompTransceiver>() != null && el.GetComp<CompTransceiver>().Props.SignalSender && el != parent)
									where el.Position.InHorDistOf(parent.Position, 24f) && ChannelMatch(el.GetComp<CompTransceiver>())
			select el.GetComp<CompTransceiver>())
			{
				if (current != this)
					Transmitters.Add(current.parent);
			}
		}

		public override void CompTick()
		{
			base.CompTick();
			currenttick++;
			// Receiving is re-evaluated once every 20 ticks, not each tick.
			if (currenttick >= 20)
			{
				if (Props.SignalReceiver)
				{
					bool foundsender = false;
					// Prunes destroyed senders and those whose channels no longer match before
					// looking for a live signal.
					Transmitters.RemoveAll(x => x == null || x.DestroyedOrNull() || !this.ChannelMatch(x.GetComp<CompTransceiver>()));
					foreach (var current in Transmitters)
					{
						var signaller = current.GetComp<CompTransceiver>();
						// A signal that started at this building is ignored, so two transceivers
						// cannot keep each other's signal alive in a loop, and the origin must
						// still be sending.
						if (signaller.SendingSig && signaller.SignalOrigin != null && signaller.SignalOrigin != parent
							&& signaller.SignalOrigin.GetComp<CompTransceiver>().SendingSig)
						{
							foundsender = true;
							this.ReceivingSig = true;
							this.SignalOrigin = signaller.SignalOrigin;
							// The neighbour that relayed the signal is stored, so the chain can be
							// followed one hop back.
							SignalBounceOrigin = current;
							break;
						}
					}
					//in which case all transmitters are inactive.
					if (!foundsender || SignalBounceOrigin == null || !SignalBounceOrigin.GetComp<CompTransceiver>().SendingSig)
					{
						this.ReceivingSig = false;
						this.SignalOrigin = null;
						SignalBounceOrigin = null;
					}
				}
				currenttick = 0;
			}
		}

		//used to listen for PowerTurnedOff
		public override void ReceiveCompSignal(string signal)
		{
			base.ReceiveCompSignal(signal);
			// A sender stops sending as soon as its power goes off.
			if (signal == "PowerTurnedOff" && Props.SignalSender)
				SendingSig = false;
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			// Save keys are fixed strings; renaming any of them loses the value in existing saves.
			Scribe_Values.Look<int>(ref this.channel, "WiFiChannel", Props.defaultChannel, false);
			Scribe_Values.Look<int>(ref this.channel2, "WiFiChannel2", Props.defaultChannel, false);

			Scribe_Values.Look<int>(ref this.wantchannel, "WantChannel", -1, false);
			Scribe_Values.Look<int>(ref this.wantchannel2, "WantChannel2", -1, false);

			Scribe_Values.Look<bool>(ref this.SendingSig_, "CurrentlySendingSignal", false, false);
			Scribe_Values.Look<bool>(ref this.ReceivingSig, "CurrentlyReceivingngSignal", false, false);

			Scribe_References.Look<ThingWithComps>(ref this.SignalOrigin, "SignalOrigin");
			Scribe_References.Look<ThingWithComps>(ref this.SignalBounceOrigin, "SignalOriginBounce");

			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				CheckValidChannel();

				// After loading, a missing pending choice is set to the live channel so
				// WantsChannelFlick does not report a change.
				if (wantchannel == -1)
					wantchannel = this.channel;

				if (multichannel == null)
					multichannel = DefDatabase<ResearchProjectDef>.AllDefsListForReading.FirstOrDefault(x => x.defName == "PowerLogicRemotesMultiChannel");
			}
		}

		public override void PostSpawnSetup(bool respawnafterload)
		{
			base.PostSpawnSetup(respawnafterload);
			multichannel = DefDatabase<ResearchProjectDef>.AllDefsListForReading.FirstOrDefault(x => x.defName == "PowerLogicRemotesMultiChannel");
			CheckValidChannel();
			if (wantchannel == -1)
				wantchannel = this.channel;
			if (Props.SignalSender)
			{
				AddThisAsTransmitter();
			}
			if (Props.SignalReceiver)
			{
				FindTransmitters();
			}
		}

		private void CheckValidChannel()
		{
			if (this.channel < Props.MinChannel || this.channel > Props.MaxChannel) { this.channel = Props.MinChannel; }

		}

		public void FlickChannel(bool playsound = true)
		{
			// A value outside the range means nothing valid is pending, so the flick does nothing.
			if (wantchannel >= Props.MinChannel && wantchannel <= Props.MaxChannel)
			{
				//first remove ourselves
				if (Props.SignalSender)
				{
					//because we DO NOT know how many, and Where, we're going to remove our current presence while we still have channel info
					//its easier than die hard with a vengeance, or the transmitters continuing to send forever and ever
					foreach (var current in from el in this.parent.Map.listerBuildings.allBuildingsColonist.Where(el => el.GetComp<CompTransceiver>() != null && el.GetComp<CompTransceiver>().Props.SignalReceiver && el != parent)
											where el.Position.InHorDistOf(parent.Position, 24f) && ChannelMatch(el.GetComp<CompTransceiver>())
				select el.GetComp<CompTransceiver>())
					{
						// Removal must happen while the old channels are still set, because
						// ChannelMatch decides which receivers held this sender.
						current.Transmitters.Remove(this.parent);
					}

					// The new channels are set before re-registering so AddThisAsTransmitter finds
					// receivers on them.
					channel = wantchannel;
					channel2 = wantchannel2;
					//then add ourselves back in as a transmitter
					AddThisAsTransmitter();
				}
				// Also applied for receiver-only comps, which skip the sender block above.
				channel = wantchannel;
				channel2 = wantchannel2;
				if (Props.SignalReceiver)
				{
					FindTransmitters();
				}
				if (playsound)
					SoundDefOf.FlickSwitch.PlayOneShot(new TargetInfo(this.parent.Position, this.parent.Map));
				ThrowCurrentText(wantchannel);
				//needs to be done as well, because we need an instant update of the "blue pinniball bumpers"
				this.parent.Map.mapDrawer.MapMeshDirty(parent.Position, MapMeshFlag.Things);

			}
		}

		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			var changeChannel = new Command_Action
			{
				icon = ChannelUp,
				hotKey = KeyBindingDefOf.Misc1,
				defaultLabel = "PowerLogic.RadioChannelUp".Translate(),
				defaultDesc = "PowerLogic.RadioChannelUpDesc".Translate(this.Props.MinChannel.ToString(), this.Props.MaxChannel.ToString()),
				action = delegate { this.WantChannel++; }
			};
			yield return changeChannel;

		changeChannel = new Command_Action
		{
			icon = ChannelDown,
			hotKey = KeyBindingDefOf.Misc2,
			defaultLabel = "PowerLogic.RadioChannelDown".Translate(),
			defaultDesc = "PowerLogic.RadioChannelDownDesc".Translate(this.Props.MinChannel.ToString(), this.Props.MaxChannel.ToString()),
			action = delegate { this.WantChannel--; }
		};
		yield return changeChannel;
			// The second-channel buttons only appear once the research is done; like
			// WantsChannelFlick this assumes the def was found.
			if (multichannel.IsFinished)
			{
		changeChannel = new Command_Action
			{
				icon = ChannelUp,
				defaultIconColor = Color.yellow,
				hotKey = KeyBindingDefOf.Misc3,
				defaultLabel = "PowerLogic.RadioChannelUp".Translate(),
				defaultDesc = "PowerLogic.RadioChannelUpDesc".Translate(this.Props.MinChannel.ToString(), this.Props.MaxChannel.ToString()),
				action = delegate { this.WantChannel2++; }
		};
		yield return changeChannel;

				changeChannel = new Command_Action
				{
					icon = ChannelDown,
					defaultIconColor = Color.yellow,
					hotKey = KeyBindingDefOf.Misc4,
					defaultLabel = "PowerLogic.RadioChannelDown".Translate(),
					defaultDesc = "PowerLogic.RadioChannelDownDesc".Translate(this.Props.MinChannel.ToString(), this.Props.MaxChannel.ToString()),
					action = delegate { this.WantChannel2--; }
				};
				yield return changeChannel;
			}
		}

		public override string CompInspectStringExtra()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (stringBuilder.Length > 0)
			{
				stringBuilder.AppendLine();
			}
			string channelstr = string.Empty;
			//display current channel.
			if (this.channel != this.wantchannel && this.wantchannel != -1)
				channelstr = this.channel.ToString() + "(" + this.wantchannel.ToString() + ")";
			else
				channelstr = this.channel.ToString();

			if (multichannel.IsFinished)
			{
				var channel2 = this.channel2;
				if (this.channel2 == -1)
					channel2 = this.channel;
				if (channel2 != this.WantChannel2 && this.WantChannel2 != -1)
					channelstr += ", " + channel2.ToString() + "(" + this.WantChannel2.ToString() + ")";
				else
					channelstr += ", " + channel2.ToString();
			}

			stringBuilder.Append("PowerLogic.RadioCurrentChannel".Translate(channelstr));
			return stringBuilder.ToString();
		}

		protected void ThrowCurrentText(int value)
		{
			// The number is shown half a cell up and right of the building's centre.
			MoteMaker.ThrowText(this.parent.TrueCenter() + new Vector3(0.5f, 0f, 0.5f), this.parent.Map, value.ToString(), Color.white, -1f);
		}

		public override void PostDraw()
		{
			if (this.WantsChannelFlick)
			{
				Vector3 position = this.parent.DrawPos;
				// Lifted 0.2 above the meta overlay layer so the pending-change icon is drawn over
				// the building.
				position.y = AltitudeLayer.MetaOverlays.AltitudeFor() + 0.2f;
				Graphics.DrawMesh(MeshPool.plane10, position, Quaternion.identity, ChannelFlick, 0);
			}
			base.PostDraw();
		}
	}
}
