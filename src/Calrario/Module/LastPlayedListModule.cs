/*
 * Binds the most recently played-with players, capped by the social model's store limit and by
 * MaxCount.
 */
using System;
using calrario.model;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class LastPlayedListModule : ListModule
    {
        public Action<Sprite2D> OnLoaded;
        public const string LastPlayedListTag = "LastPlayedListModule:LastPlayed";
        public Binding LastPlayedCount = new Binding();
        public int MaxCount = 90;

        public override void Init()
        {
            SetupListBinding(LastPlayedListTag);

            // The shown count is the smallest of the three limits. Example: 120 entries, a store
            // limit of 100 and MaxCount 90 give 90 entries from the front of the list.
            var maxCount = Math.Min(GlobalModel.socialModel.lastPlayed.Count, GlobalModel.socialModel.LastPlayedStoreLimit);
            var lastPlayed = GlobalModel.socialModel.lastPlayed.GetRange(0, Math.Min(MaxCount, maxCount));
            LastPlayedCount.Value = lastPlayed.Count;

            if (ListBinding != null)
            {
                ListBinding.Value = lastPlayed;
                OnLoaded?.Invoke(this);
            }
        }
    }
}
