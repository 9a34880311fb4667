/*
 * Decides which pawns a sensor on the same building reacts to, using two saved toggles. One toggle
 * accepts pawns hostile to the player faction and the other accepts every other pawn. ValidPawn
 * answers that question for a candidate pawn, the gizmos flip the toggles, and PostExposeData
 * saves them.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace PowerLogic
{
    [StaticConstructorOnStartup]
    public class CompIFF : ThingComp
    {
        /// <summary>
        /// Loaded once at startup. Both toggle buttons share this icon and differ only by their
        /// green or red tint.
        /// </summary>
        public static readonly Texture2D FriendIcon = ContentFinder<Texture2D>.Get("Things/Pawn/Humanlike/UI/IconHuman", true);

        /// <summary>
        /// Both toggles start false, so a new component accepts no pawn until one is switched on.
        /// </summary>
        bool TriggerFriends;

        bool TriggerFoes;

        public override void PostExposeData()
        {
            Scribe_Values.Look<bool>(ref this.TriggerFriends, "triggerfriends", false);
            Scribe_Values.Look<bool>(ref this.TriggerFoes, "triggerfoes", false);
            base.PostExposeData();
        }

        /// <summary>
        /// Returns false for null. Because &amp;&amp; binds tighter than ||, the test reads
        /// (hostile and TriggerFoes) or (not hostile and TriggerFriends). Any pawn not hostile to
        /// the player, neutral ones included, falls under the friend toggle.
        /// </summary>
        public bool ValidPawn(Pawn pawn)
        {
            if (pawn != null)
            {
                if (GenHostility.HostileTo(pawn, Faction.OfPlayer) && this.TriggerFoes == true || !(GenHostility.HostileTo(pawn, Faction.OfPlayer)) && this.TriggerFriends == true)
                {
                    return true;
                }
            }
            return false;
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            Command_Toggle friend = new Command_Toggle();
            friend.icon = FriendIcon;
            friend.hotKey = KeyBindingDefOf.DesignatorRotateLeft;
            // isActive reads the field live, while the label and description below are picked from
            // the state at the moment the gizmos are built.
            friend.isActive = () => { return this.TriggerFriends; };
            friend.toggleAction = delegate { this.TriggerFriends = !this.TriggerFriends; };
            friend.defaultIconColor = Color.green;
            if (this.TriggerFriends == false)
            {
                friend.defaultDesc = "PowerLogic.IFFFriendlyOff".Translate();
                friend.defaultLabel = "PowerLogic.IFFFriendlyOff".Translate();
            }
            else
            {
                friend.defaultDesc = "PowerLogic.IFFFriendlyOn".Translate();
                friend.defaultLabel = "PowerLogic.IFFFriendlyOn".Translate();
            }
            Command_Toggle foe = new Command_Toggle();
            foe.icon = FriendIcon;
            foe.hotKey = KeyBindingDefOf.DesignatorRotateRight;
            foe.defaultIconColor = Color.red;
            foe.isActive = () => { return this.TriggerFoes; };
            foe.toggleAction = delegate { this.TriggerFoes = !this.TriggerFoes; };
            if (this.TriggerFoes == false)
            {
                foe.defaultDesc = "PowerLogic.IFFFoeOff".Translate();
                foe.defaultLabel = "PowerLogic.IFFFoeOff".Translate();
            }
            else
            {
                foe.defaultDesc = "PowerLogic.IFFFoeOn".Translate();
                foe.defaultLabel = "PowerLogic.IFFFoeOn".Translate();
            }
            yield return friend;
            yield return foe;
        }
    }

    /// <summary>
    /// Setting compClass makes a def carrying these properties create CompIFF.
    /// </summary>
    public class CompProperties_IFF : CompProperties
    {
        public CompProperties_IFF()
        {
            compClass = typeof(CompIFF);
        }

    }
}
