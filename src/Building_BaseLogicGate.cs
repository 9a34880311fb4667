/*
 * Works as a logic gate: it turns its own power transmission on or off from the powered state of
 * up to two adjacent input sockets and an optional inverter socket. A newly built gate claims
 * cardinally adjacent sockets that no other gate holds when it spawns. While its flick switch is
 * on, each tick dispatches on the stored gate type to AndTick, OrTick or XorTick, which set the
 * gate's flow and tell each socket whether to pass power. Changing the type or flicking off blocks
 * all flow, leaving the map releases the sockets, and ExposeData saves the type, socket references
 * and flow flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace PowerLogic
{
	[StaticConstructorOnStartup]
	public class Building_BaseLogicGate : Building, IBaseGate
	{
		//Graphics
		public static readonly Graphic GraphicAnd = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/AndGateAtlas");
		public static readonly Graphic GraphicOr = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/OrGateAtlas");
		public static readonly Graphic GraphicXor = GraphicDatabase.Get<Graphic_Single>("Things/Buildings/PowerLogic/XorGateAtlas");
		//UI
		public static readonly Texture2D AndUI = ContentFinder<Texture2D>.Get("Things/Buildings/PowerLogic/AndGateUI", true);
		public static readonly Texture2D OrUI = ContentFinder<Texture2D>.Get("Things/Buildings/PowerLogic/OrGateUI", true);
		public static readonly Texture2D XorUI = ContentFinder<Texture2D>.Get("Things/Buildings/PowerLogic/XorGateUI", true);

		/// <summary>
		/// Holds one of the Gate enum values as an int; Tick and Graphic switch on it, and
		/// ExposeData saves it with And as the default.
		/// </summary>
		private int gatetype = (int)Gate.And;

		//Ingoing connections, only and-connections are allowed.
		protected Building_InputSocket Input1;
		protected Building_InputSocket Input2;

		/// <summary>
		/// When set, every tick method inverts the gate's output and drives the inverter with that
		/// inverted result.
		/// </summary>
		protected Building_NotInverter Inverter;

		/// <summary>
		/// Raw flow flag; the AllowFlow property also requires the flick switch to be on.
		/// </summary>
		private bool allowflow;
		/// <summary>
		/// Set only in PostMake and never saved, so only a freshly built gate auto-claims sockets
		/// in SpawnSetup, not one loaded from a save.
		/// </summary>
		private bool justmade;
		protected CompFlickable flicker;
		/// <summary>
		/// Record which input OrTick last let through, so the same socket calls are not repeated
		/// every tick while the winner stays the same.
		/// </summary>
		private bool lastflowIn1;
		private bool lastflowIn2;

		public override IEnumerable<Gizmo> GetGizmos()
		{
			foreach(var gizmo in base.GetGizmos())
			{
				yield return gizmo;
			}
			// Each toggle calls ChangeGateType and shows as active while gatetype matches its own
			// value.
			var andgizmo = new Command_Toggle
			{
				icon = AndUI,
				defaultLabel = "PowerLogic.AndGate".Translate(),
				defaultDesc = "PowerLogic.AndGateDesc".Translate(),
				hotKey = KeyBindingDefOf.Misc1,
				toggleAction = () => ChangeGateType(Gate.And),
				isActive = () => gatetype == (int)Gate.And
			};
			var orgizmo = new Command_Toggle
			{
				icon = OrUI,
				defaultLabel = "PowerLogic.OrGate".Translate(),
				defaultDesc = "PowerLogic.OrGateDesc".Translate(),
				hotKey = KeyBindingDefOf.Misc2,
				toggleAction = () => ChangeGateType(Gate.Or),
				isActive = () => gatetype == (int)Gate.Or
			};
			var xorgizmo = new Command_Toggle
			{
				icon = XorUI,
				defaultLabel = "PowerLogic.XorGate".Translate(),
				defaultDesc = "PowerLogic.XorGateDesc".Translate(),
				hotKey = KeyBindingDefOf.Misc3,
				toggleAction = () => ChangeGateType(Gate.Xor),
				isActive = () =>  gatetype == (int)Gate.Xor
			};
			yield return andgizmo;
			yield return orgizmo;
			yield return xorgizmo;
		}

		private void ChangeGateType(Gate newtype)
		{
			// Acts only on a real change: all flow is blocked so the next tick rebuilds it under
			// the new rule, and the mesh is dirtied so the new Graphic is drawn.
			if (gatetype != (int)newtype)
			{
				gatetype = (int)newtype;
				AllBlockFlow();
				Map.mapDrawer.MapMeshDirty(Position, MapMeshFlag.Things);
			}
		}

		public override Graphic Graphic
		{
			get
			{
				// Undefined or any unknown value falls back to the base graphic; the three known
				// types use their own art wrapped in a basic link drawer.
				switch (gatetype)
				{
					default:

						return base.Graphic;
					case (int)Gate.And:
						return GraphicAnd.WrapLinked(LinkDrawerType.Basic);
					case (int)Gate.Or:
						return GraphicOr.WrapLinked(LinkDrawerType.Basic);
					case (int)Gate.Xor:
						return GraphicXor.WrapLinked(LinkDrawerType.Basic);
				}
			}
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			flicker = this.GetComp<CompFlickable>();
			// Finds colonist input sockets cardinally adjacent and not yet held by a gate. An
			// inverter goes to AddNot first; if that slot is taken, AddInput also rejects it, so a
			// second inverter stays unclaimed. With three plain sockets, the first two fill Input1
			// and Input2 and the third stays free.
			if (justmade)
			{
				foreach (
					var socket in
						map.listerBuildings.allBuildingsColonist.Where(
				            el => el is Building_InputSocket && el.Position.AdjacentToCardinal(Position))
							.Select(el => el as Building_InputSocket)
							.Where(IS => IS.Position.AdjacentToCardinal(Position) && !IS.hasgate))
				{
					if ((socket is Building_NotInverter) && AddNot(socket as Building_NotInverter))
						socket.hasgate = true;

					else if (AddInput(socket))
						socket.hasgate = true;
				}
			}
		}

		protected override void ReceiveCompSignal(string signal)
		{
			base.ReceiveCompSignal(signal);
			// Only flicking off is handled here; after flicking on, the next Tick recomputes flow
			// because Tick runs gate logic only while the switch is on.
			if (signal == "FlickedOff")
				AllBlockFlow();
		}

		private void AllBlockFlow()
		{
			AllowFlow = false;
			lastflowIn1 = false;
			lastflowIn2 = false;
			if (Input1 != null)
				Input1.AllowFlow(false);
			if (Input2 != null)
				Input2.AllowFlow(false);
			if (Inverter != null)
				Inverter.AllowFlow(false);
		}


		public override void PostMake()
		{
			base.PostMake();
			justmade = true;
		}

		public override bool TransmitsPowerNow
		{
			get { return AllowFlow; }
		}

		public virtual bool AllowFlow
		{
			// flicker must already be set by SpawnSetup or the post-load step in ExposeData before
			// this is read.
			get { return allowflow && flicker.SwitchIsOn; }
			protected set
			{
				// The power net is notified only when the raw flag actually changes.
				if (allowflow != value)
				{
					allowflow = value;
					Map.powerNetManager.Notfiy_TransmitterTransmitsPowerNowChanged(PowerComp);
				}
			}
		}

		/// <summary>
		/// Matches by ThingID, clears only the first slot that matches and returns, and lowers the
		/// raw flag directly rather than through the setter.
		/// </summary>
		public virtual void CheckInputsDespawn(Building_InputSocket input)
		{
			if (Input1 != null)
			{
				if (input.ThingID == Input1.ThingID)
				{
					Input1 = null;
					allowflow = false;
					return;
				}
			}
			if (Input2 != null)
			{
				if (input.ThingID == Input2.ThingID)
				{
					Input2 = null;
					allowflow = false;
					return;
				}
			}
			if (Inverter != null)
			{
				if (input.ThingID == Inverter.ThingID)
				{
					Inverter = null;
					allowflow = false;
				}
			}
		}

		/// <summary>
		/// Rejects null, already claimed or inverter sockets, then fills Input1 before Input2 and
		/// returns false when both are full; the caller sets hasgate.
		/// </summary>
		public bool AddInput(Building_InputSocket Input)
		{
			if (Input == null || Input.hasgate || (Input is Building_NotInverter))
				return false;

			if (Input1 == null)
			{
				Input1 = Input;
				return true;
			}

			if (Input2 == null)
			{
				Input2 = Input;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Holds at most one inverter; like AddInput it leaves setting hasgate to the caller.
		/// </summary>
		public bool AddNot(Building_NotInverter notgate)
		{
			if (notgate == null || notgate.hasgate)
				return false;

			if (Inverter == null)
			{
				Inverter = notgate;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clearing hasgate lets another gate claim these sockets when it is built.
		/// </summary>
		public override void DeSpawn()
		{
			if (Input1 != null)
			{
				Input1.hasgate = false;
				Input1 = null;
			}

			if (Input2 != null)
			{
				Input2.hasgate = false;
				Input2 = null;
			}
			if (Inverter != null)
			{
				Inverter.hasgate = false;
				Inverter = null;
			}
			base.DeSpawn();
		}

		/// <summary>
		/// Releases the sockets the same way as DeSpawn before the building is destroyed.
		/// </summary>
		public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Input1 != null)
			{
				Input1.hasgate = false;
				Input1 = null;
			}

			if (Input2 != null)
			{
				Input2.hasgate = false;
				Input2 = null;
			}
			if (Inverter != null)
			{
				Inverter.hasgate = false;
				Inverter = null;
			}
			base.Destroy(mode);
		}

		public override void ExposeData()
		{
			base.ExposeData();

			Scribe_Values.Look(ref gatetype, "GateType", (int)Gate.And);
			Scribe_References.Look(ref Input1, "Input1");
			Scribe_References.Look(ref Input2, "Input2");
			Scribe_References.Look(ref Inverter, "Inverter");

			Scribe_Values.Look(ref allowflow, "AllowFlow");

			Scribe_Values.Look(ref lastflowIn1, "LastInOne");
			Scribe_Values.Look(ref lastflowIn2, "LastInTwo");

			// AllowFlow reads flicker, so it is fetched here after loading if not yet set.
			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				if (flicker == null)
					flicker = GetComp<CompFlickable>();
			}
		}

		public override string GetInspectString()
		{
			var sb = new StringBuilder(base.GetInspectString());

			sb.Append("PowerSwitch_Power".Translate() + ": ");
			// Shows the raw flag, so it can read on while the flick switch is off.
			if (allowflow)
				sb.AppendLine("On".Translate().ToLower());
			else
				sb.AppendLine("Off".Translate().ToLower());

			// Counts only the two plain inputs; an attached inverter is reported on its own line.
			var connections = 0;
			if (Input1 != null)
				connections++;
			if (Input2 != null)
				connections++;

			sb.Append("Connected to " + connections + " Input(s)");
			if (Inverter == null) return sb.ToString();
			sb.AppendLine();
			sb.Append("Connected to Inverter");


			return sb.ToString();
		}

		/// <summary>
		/// Tick and Graphic match these exact values; Undefined selects no logic and the base
		/// graphic.
		/// </summary>
		private enum Gate
		{
			Undefined = 0,
			And = 1,
			Or = 2,
			Xor = 4
		}

		#region I want to die

		/// <summary>
		/// With an inverter, any powered input is blocked and the gate and inverter turn off; with
		/// none powered, both turn on, and the lastflow flags are cleared. Without an inverter,
		/// Input1 wins: when it is powered only it passes, else a powered Input2 passes. If Input2
		/// was passing and Input1 becomes powered, lastflowIn1 is false, so the gate switches to
		/// Input1 and blocks Input2.
		/// </summary>
		private void OrTick()
		{
			if (Inverter != null)
			{
				var balance = false;
				if (Input1 != null)
				{
					if (Input1.Powered)
					{
						balance = true;
						Input1.AllowFlow(false);
					}
				}
				if (Input2 != null)
				{
					if (Input2.Powered)
					{
						balance = true;
						Input2.AllowFlow(false);
					}
				}
				if (balance)
				{
					Inverter.AllowFlow(false);
					AllowFlow = false;
				}
				else
				{
					AllowFlow = true;
					Inverter.AllowFlow(true);
				}
			   lastflowIn1 = false;
				lastflowIn2 = false;
			}
			else
			{
				if (Input1 != null && Input1.Powered)
				{
					if (!lastflowIn1)
					{
						if (Input2 != null)
							Input2.AllowFlow(false);
						Input1.AllowFlow(true);
						AllowFlow = true;
						lastflowIn1 = true;
						lastflowIn2 = false;
					}
				}
				else if (Input2 != null && Input2.Powered)
				{
					if (!lastflowIn2)
					{
						if (Input1 != null)
							Input1.AllowFlow(false);
						Input2.AllowFlow(true);
						AllowFlow = true;
						lastflowIn2 = true;
						lastflowIn1 = false;
					}
				}
				else if (AllowFlow)
				{
					AllowFlow = false;
					if (Input2 != null)
						Input2.AllowFlow(false);
					if (Input1 != null)
						Input1.AllowFlow(false);
					lastflowIn2 = false;
					lastflowIn1 = false;
				}
			}
		}

		/// <summary>
		/// Does nothing unless both inputs are attached. Without an inverter, both powered turns
		/// the gate on with only Input2 passing; otherwise the gate turns off. With an inverter,
		/// both powered turns everything off, and any other case blocks both inputs while the gate
		/// and inverter turn on. Checking AllowFlow first means calls are made only on transitions.
		/// </summary>
		private void AndTick()
		{
			if (Input1 != null && Input2 != null)
			{
				var hasInverter = Inverter != null;
				if (Input1.Powered && Input2.Powered)
				{
					if (hasInverter)
					{
						if (AllowFlow)
						{
							Inverter.AllowFlow(false);
							Input2.AllowFlow(false);
							Input1.AllowFlow(false);
							AllowFlow = false;
						}
					}
					else if (!AllowFlow)
					{
						Input2.AllowFlow(true);
						Input1.AllowFlow(false);
						AllowFlow = true;
					}
				}
				else
				{
					if (hasInverter)
					{
						if (!AllowFlow)
						{
							Input2.AllowFlow(false);
							Input1.AllowFlow(false);
							AllowFlow = true;
							Inverter.AllowFlow(true);
						}
					}
					else if (AllowFlow)
					{
						AllowFlow = false;
						Input2.AllowFlow(false);
						Input1.AllowFlow(false);
					}
				}
			}
		}

		/// <summary>
		/// A missing input counts as unpowered. With an inverter, the gate and inverter turn on
		/// when both inputs agree. Without one, the gate turns on when exactly one input is
		/// powered, passing it and blocking the other: Input1 powered with Input2 missing gives in1
		/// true, in2 false, so Input1 passes.
		/// </summary>
		private void XorTick()
		{
			var in1 = false;
			var in2 = false;
			if (Input1 != null && Input1.Powered)
			{
				in1 = true;
			}
			if (Input2 != null && Input2.Powered)
			{
				in2 = true;
			}
			if (Inverter != null)
			{
				if (!AllowFlow && (in1 == in2))
				{
					if (in1)
					{
						Input1.AllowFlow(false);
					}
					if (in2)
					{
						Input2.AllowFlow(false);
					}
					AllowFlow = true;
					Inverter.AllowFlow(true);
					return;
				}
				if (AllowFlow && (in1 != in2))
				{
					Inverter.AllowFlow(false);
					if (in1)
					{
						Input1.AllowFlow(false);
					}
					if (in2)
					{
						Input2.AllowFlow(false);
					}
					AllowFlow = false;
					return;
				}
			}
			else
			{
				if (AllowFlow && (in1 == in2))
				{
					AllowFlow = false;
					if (in1)
					{
						Input1.AllowFlow(false);
					}
					if (in2)
					{
						Input2.AllowFlow(false);
						return;
					}
				}
				else if (!AllowFlow && (in1 != in2))
				{
					if (in1)
					{
						Input1.AllowFlow(true);
					}
					else if (Input1 != null)
					{
						Input1.AllowFlow(false);
					}
					if (in2)
					{
						Input2.AllowFlow(true);
					}
					else if (Input2 != null)
					{
						Input2.AllowFlow(false);
					}
					AllowFlow = true;
				}
			}
		}


		/// <summary>
		/// Runs the base tick first, then gate logic only while the flick switch is on.
		/// </summary>
		public override void Tick()
		{
			base.Tick();
			if (flicker.SwitchIsOn)
			{
				switch (gatetype)
				{
					case (int)Gate.Undefined:
						break;
					case (int)Gate.And:
						AndTick();
						break;
					case (int)Gate.Or:
						OrTick();
						break;
					case (int)Gate.Xor:
						XorTick();
						break;
					default:
						break;
				}
			}
		}

		#endregion
	}
}
