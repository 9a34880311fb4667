/*
 * Adds to a CompTransceiver door a programmable sequence of DoorAction steps, each followed by a
 * wait. The steps open and hold, release and close, flick off, forbid, unforbid or switch
 * channels. CompTick plays the sequence only while the door is powered and receiving from an
 * origin whose transceiver is sending. CycleActions runs one step or one slice of waiting per
 * call. The door's private open and close methods and its hold-open field are reached by
 * reflection. The list, the current index and the pending wait are saved, and sibling comps are
 * re-cached after spawn and after load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RimWorld;
using Verse;
using System.Reflection;
using System.Linq;
using UnityEngine;
using Verse.AI;
using Verse.Sound;

namespace PowerLogic
{
    public class CompRemoteDoor : CompTransceiver
    {
        // Remote Door Actions and their methods
        #region Remote Door Actions

        bool DoActions = false;

        /// <summary>
        /// Remaining wait before the next step. It is loaded from the finished step's info and
        /// lowered by 20 on each CycleActions call.
        /// </summary>
        int DoorActionNextTick = 0;

        /// <summary>
        /// One step of the sequence. Name selects the action and info is the wait after it. The two
        /// data ints are read only by DoorChannelSwitch, as which channel to set and its new value.
        /// </summary>
        public class DoorAction : IExposable
        {
            public string Name;

            public int info;

            public int dataint1;

            public int dataint2;

            /// <summary>
            /// Integer division by 60, so an info of 150 gives 2. Zero or a negative value gives 0.
            /// </summary>
            public int Seconds()
            {
                if (info > 0)
                {
                    return (info / 60);
                }
                return 0;
            }

            public void ExposeData()
            {
                Scribe_Values.Look<string>(ref Name, "DoorActionName", "Unknown Action");
                Scribe_Values.Look<int>(ref info, "DoorActionInfo", 0);
                Scribe_Values.Look<int>(ref dataint1, "DoorActionDataPrimary", 0);
                Scribe_Values.Look<int>(ref dataint2, "DoorActionDataSecondary", 0);
            }

            /// <summary>
            /// Builds a new instance with the same four values, so edits to the copy leave the list
            /// entry unchanged.
            /// </summary>
            public DoorAction Clone()
            {
                return new DoorAction(Name, info, dataint1, dataint2);
            }

            public DoorAction()
            {
                Name = "Unknown Action";
                info = 0;
                dataint1 = 0;
                dataint2 = 0;
            }

            /// <summary>
            /// Leaves both data ints at 0. A call with exactly two arguments binds here rather than
            /// to the overload with optional parameters.
            /// </summary>
            public DoorAction(string name, int inf)
            {
                Name = name;
                info = inf;
            }

            public DoorAction(string name, int inf, int dat1 = 0, int dat2 = 0) : this(name, inf)
            {
                dataint1 = dat1;
                dataint2 = dat2;
            }
        }

        /// <summary>
        /// Ordered steps, played by the index CurrentAction. The list is saved deeply and recreated
        /// empty if the save lacks it.
        /// </summary>
        public List<DoorAction> ActionList = new List<DoorAction>();

        int CurrentAction = 0;

        /// <summary>
        /// Sibling comps cached in PostSpawnSetup and again at PostLoadInit. The actions and
        /// CompTick dereference them directly.
        /// </summary>
        CompFlickable flickableComp;
        CompPowerTrader Power;
        CompForbiddable forbider;

        public int GetChannel1()
        {
            return channel;
        }

        public int GetChannel2()
        {
            return channel2;
        }

        public bool hasresearch
        {
            get { return multichannel.IsFinished; } 
        }

        /// <summary>
        /// Writes the wanted channel rather than channel itself. DoorChannelSwitch follows these
        /// calls with FlickChannel(false).
        /// </summary>
        public void SetChannel1(int value)
        {
            WantChannel = value;
        }

        public void SetChannel2(int value)
        {
            WantChannel2 = value;
        }

        



        /// <summary>
        /// This is a direct cast, so a parent that is not a Building_Door throws
        /// InvalidCastException here.
        /// </summary>
        private Building_Door ParentDoor
        {
            get
            {
                return (Building_Door)this.parent;
            }
        }

        public override void PostExposeData()
        {
            

            base.PostExposeData();
            Scribe_Collections.Look<DoorAction>(ref ActionList, "DoorActionList", LookMode.Deep);
            Scribe_Values.Look<bool>(ref DoActions, "DoingAction", false);
            Scribe_Values.Look<int>(ref DoorActionNextTick, "TicksToNextAction", 0);
            Scribe_Values.Look<int>(ref CurrentAction, "CurrentAction", 0);
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (ActionList == null)
                {
                    ActionList = new List<DoorAction>();
                }
                if (flickableComp == null)
                {
                    flickableComp = parent.GetComp<CompFlickable>();
                }
                if (Power == null)
                {
                    Power = parent.GetComp<CompPowerTrader>();
                }
                if (forbider == null)
                {
                    forbider = parent.GetComp<CompForbiddable>();
                }
            }
        }

        /// <summary>
        /// Runs at most one step per call. Past the end of the list, which includes an empty list,
        /// it resets the index and the wait and clears DoActions. Otherwise a positive wait is
        /// reduced by 20 and the call ends. For example, an info of 60 leaves waits of 40, 20 and 0
        /// on three calls, and the fourth call runs the next step. A wait of 50 drops to -10, which
        /// also counts as done.
        /// </summary>
        private void CycleActions()
        {
            if (CurrentAction > ActionList.Count() - 1)
            {
                CurrentAction = 0;
                DoActions = false;
                DoorActionNextTick = 0;
            }
            else
            {
                // Only cycle if the next tick value is 0, otherwise decrement and return
                if (DoorActionNextTick > 0)
                {
                    DoorActionNextTick = DoorActionNextTick - 20;
                    return;
                }
                DoorAction action = ActionList[CurrentAction];
                switch (action.Name)
                {
                    case "DoorAddOpenAction":
                        this.AutoOpenToHold();
                        break;
                    case "DoorAddCloseAction":
                        this.AutoReleaseHoldToClose();
                        break;
                    case "DoorFlickOff":
                        flickableComp.SwitchIsOn = false;
                        break;
                    case "DoorForbid":
                        forbider.Forbidden = true;
                        break;
                    case "DoorUnforbid":
                        forbider.Forbidden = false;
                        break;
                    case "DoorChannelSwitch":
                        // dataint1 picks channel 1 or 2 and dataint2 is the new value. Any other
                        // dataint1 sets nothing, but FlickChannel is still called.
                        if (action.dataint1 == 1)
                        {
                            SetChannel1(action.dataint2);
                        }
                        else if (action.dataint1 == 2)
                        {
                            SetChannel2(action.dataint2);
                        }
                        FlickChannel(false);
                        // When the next step is also a channel switch, the index advances without
                        // loading a wait. The next call then runs that switch at once, and this
                        // step's info is ignored.
                        if (ActionList.Count() > CurrentAction+1 && ActionList[CurrentAction+1].Name == "DoorChannelSwitch")
                        {
                            CurrentAction++;
                            return;
                        }
                        break;
                    default:
                        break;
                }
                // Unknown names also reach this point and act as a plain wait.
                DoorActionNextTick = action.info;
                CurrentAction++;
            }
        }

        /// <summary>
        /// Acts only when the door is closed. It sets the private hold flag first, then calls the
        /// private DoorOpen with 60 through reflection. Any exception, including the null reference
        /// raised when GetMethod finds no such method, is caught and logged.
        /// </summary>
        void AutoOpenToHold()
        {
            if (!ParentDoor.Open)
            {
                ReflectHold = true;
                try
                {
                    typeof(Building_Door).GetMethod("DoorOpen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parent, new object[] { 60 });
                }
                catch
                {
                    Log.Message("Remote Door Reflection Error (DoorOpen)");
                }
            }
        }

        public override void PostSpawnSetup(bool respawnafterload)
        {
            base.PostSpawnSetup(respawnafterload);
            flickableComp = parent.GetComp<CompFlickable>();
            Power = parent.GetComp<CompPowerTrader>();
            forbider = parent.GetComp<CompForbiddable>();
        }

        /// <summary>
        /// Acts only when the door is open. It clears the hold and calls FriendlyTouched before
        /// invoking the private DoorTryClose through reflection. A failure is only logged.
        /// </summary>
        void AutoReleaseHoldToClose()
        {
            if (ParentDoor.Open)
            {
                ReflectHold = false;
                ParentDoor.FriendlyTouched();
                try
                {
                    typeof(Building_Door).GetMethod("DoorTryClose", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(parent, new object[0]);
                }
                catch
                {
                    Log.Message("Remote Door Reflection Error (DoorTryClose)");
                }
            }
        }

        /// <summary>
        /// Reads the public HoldOpen and writes the private holdOpenInt field through reflection.
        /// The write is skipped when the value already matches.
        /// </summary>
        bool ReflectHold
        {
            get
            {
                return ParentDoor.HoldOpen;
            }
            set
            {
                if (value != ParentDoor.HoldOpen)
                {
                    try
                    {
                        typeof(Building_Door).GetField("holdOpenInt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(parent, value);
                    }
                    catch
                    {
                        Log.Message("Remote Door Reflection Error (Hold Open)");
                    }
                }
            }
        }
        #endregion

        public override void CompTick()
        {
            base.CompTick();
            // currenttick belongs to CompTransceiver, and the sequence advances only on ticks
            // where it is 0.
            if (currenttick == 0)
            {
                if (Power.PowerOn)
                {
                    // Without a signal from a sending origin nothing changes here, so a running
                    // sequence pauses at its current step and wait.
                    if (ReceivingSig && SignalOrigin != null && SignalOrigin.GetComp<CompTransceiver>().SendingSig)
                    {
                        // The first qualifying pass only arms DoActions and returns, so the first
                        // step runs on the next qualifying pass. When the list finishes,
                        // CycleActions clears DoActions. If the signal is still present, the next
                        // pass re-arms it and the list replays from the start.
                        if (!DoActions)
                        {
                            DoActions = true;
                            return;
                        }

                        if (DoActions)
                        {
                            CycleActions();
                        }
                    }
                }
                else
                {
                    // Losing power clears the received signal and DoActions but keeps
                    // CurrentAction and the wait. A later signal therefore resumes the sequence
                    // where it stopped.
                    ReceivingSig = false;
                    DoActions = false;
                }
            }
        }

        /// <summary>
        /// Appends to the base text the listening status, the signal origin's label and, when it
        /// differs, the bounce origin's label. An unpowered door shows only the inactive text.
        /// </summary>
        public override string CompInspectStringExtra()
        {
            var text = new StringBuilder(base.CompInspectStringExtra());
            if (text.Length > 0)
            {
                text.AppendLine();
            }
            if (Power.PowerOn)
            {
                text.Append("PowerLogic.ReceiverListening".Translate());
                if (ReceivingSig)
                {
                    text.Append("PowerLogic.ReceiverDetectSignal".Translate(SignalOrigin.LabelCap));
                    if (SignalBounceOrigin != null && SignalBounceOrigin != SignalOrigin)
                    {
                        text.Append("PowerLogic.ReceiverDetectBounce".Translate(SignalBounceOrigin.LabelCap));
                    }
                }
            }
            else
            {
                text.Append("PowerLogic.ReceiverInactive".Translate());
            }
            return text.ToString();
        }
    }
}
