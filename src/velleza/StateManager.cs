/*
 * Reports values that are new since the previous round: Begin empties Next, Add fills it, and End
 * lists the items of Next that are missing from Current before swapping the two sets.
 */
using System;
using System.Collections.Generic;

namespace velleza
{
    public class StateManager<T>
    {
        public HashSet<T> Current = new HashSet<T>();
        public HashSet<T> Next = new HashSet<T>();

        public void Clear()
        {
            Current.Clear();
        }

        public void Begin()
        {
            Next.Clear();
        }

        public bool Add(T value)
        {
            return Next.Add(value);
        }

        public string End()
        {
            // Stays null when nothing is new, otherwise new items are joined by commas, e.g.
            // "3,7".
            string sAdd = null;

            foreach (T item in Next)
            {
                if (!Current.Contains(item))
                {
                    if (sAdd != null) sAdd += ",";
                    sAdd += item;
                }
            }

            HashSet<T> dAdd = Current;
            Current = Next;
            Next = dAdd;

            return sAdd;
        }
    }
}
