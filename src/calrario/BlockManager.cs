using System.Collections.Generic;
using calrario.model;
using calrario.net;

namespace calrario
{
    public static class BlockManager
    {
        public static List<float> BlockedIds = new List<float>();

        public static async void FetchBlockedIds()
        {
            var result = await Api.GetBlockedPlayerIds();
            if (result == null) return;

            SetBlockedIds(result);
        }

        public static void SetBlockedIds(List<float> blockedIds)
        {
            if (blockedIds == null) return;

            BlockedIds = blockedIds;
        }

        public static void AddId(float id)
        {
            if (BlockedIds.Contains(id)) return;
            
            BlockedIds.Add(id);

            CalrarioController.instance.refreshBlockedList();
        }
        
        public static void RemoveId(float id)
        {
            BlockedIds.Remove(id);

            CalrarioController.instance.refreshBlockedList();
        }

        public static bool IsBlocked(float id)
        {
            return BlockedIds.Contains(id);
        }
    }

}
