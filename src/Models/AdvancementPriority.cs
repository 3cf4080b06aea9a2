/*
 * Maps each advancement priority to a localized display string, and holds a ranking of the three
 * priorities plus two boolean flags. The ranking starts as Staying, Falling, Advancing. Each
 * setter moves the requested value into its slot by swapping it with the slot that currently holds
 * it, so the three slots stay a permutation and no value appears twice.
 */
using System;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class AdvancementPriorityTools
    {
        public static String GetLocalizedName(AdvancementPriority ap)
        {
            switch (ap)
            {
                case AdvancementPriority.Advancing:
                    return CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes.AdvancementPriorityAdvancing;

                case AdvancementPriority.Staying:
                    return CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes.AdvancementPriorityStaying;

                case AdvancementPriority.Falling:
                    return CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes.AdvancementPriorityFalling;

                // Any value outside the three named members, such as an integer cast to the enum,
                // falls back to the invalid-priority string.
                default:
                    return CyteTor.VALROVAN.LORRILIA.Localizations.LocStrRes.AdvancementPriorityInvalid;
            }
        }
    }

    public class AdvancementPrioritySetting
    {
        AdvancementPriority first = AdvancementPriority.Staying;
        AdvancementPriority second = AdvancementPriority.Falling;
        AdvancementPriority third = AdvancementPriority.Advancing;

        public AdvancementPriority First
        {
            get
            {
                return first;
            }
            // Assigning the value this slot already holds changes nothing, because neither branch
            // matches. A value held by no slot is ignored the same way.
            set
            {
                if (second == value)
                {
                    swap(ref first, ref second);
                }
                else if (third == value)
                {
                    // Example: with the default order, setting First to Advancing swaps first and
                    // third, giving Advancing, Falling, Staying.
                    swap(ref first, ref third);
                }
            }
        }

        public AdvancementPriority Second
        {
            get
            {
                return second;
            }
            set
            {
                if (first == value)
                {
                    // The displaced value takes the slot the new value came from, so the other
                    // slot keeps its place in the ranking.
                    swap(ref second, ref first);
                }
                else if (third == value)
                {
                    swap(ref second, ref third);
                }
            }
        }

        public AdvancementPriority Third
        {
            get
            {
                return third;
            }
            set
            {
                if (first == value)
                {
                    swap(ref third, ref first);
                }
                else if (second == value)
                {
                    swap(ref third, ref second);
                }
            }
        }

        private void swap(ref AdvancementPriority ap1, ref AdvancementPriority ap2)
        {
            AdvancementPriority temp = ap1;
            ap1 = ap2;
            ap2 = temp;
        }

        public Boolean LeastAdvancingHasPriority;
        public Boolean LeastFallingHasPriority;
    }
}
