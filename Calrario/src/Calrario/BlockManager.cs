/*
 * Keeps the blocked player ids in one shared static list that FetchBlockedIds fills from the
 * server, SetBlockedIds replaces wholesale, and AddId and RemoveId edit one id at a time. AddId of
 * a new id and every RemoveId call instance.refreshBlockedList, so CalrarioController.Setup must
 * have run first.
 */
using System;
using System.Collections.Generic;
using Calrario.Net;
using Velleza;
using static Calrario.CalrarioController;

namespace Calrario
{
    public static class BlockManager
    {
        public static List<float> BlockedIds = new List<float>();

        /// <summary>
        /// Callers cannot await this async void method; a null response leaves the current list as
        /// it is.
        /// </summary>
        public static async void FetchBlockedIds()
        {
            List<float> response = await Api.GetBlockedPlayerIds();
            if (response == null)
                return;
            SetBlockedIds(response);
        }

        public static void SetBlockedIds(List<float> blockedIds)
        {
            if (blockedIds == null)
                return;
            BlockedIds = blockedIds;
        }

        public static void AddId(float id)
        {
            if (!BlockedIds.Contains(id))
            {
                BlockedIds.Add(id);
                instance.refreshBlockedList();
            }
        }

        public static void RemoveId(float id)
        {
            BlockedIds.Remove(id);
            instance.refreshBlockedList();
        }

        public static bool IsBlocked(float id)
        {
            return BlockedIds.Contains(id);
        }
    }
}
