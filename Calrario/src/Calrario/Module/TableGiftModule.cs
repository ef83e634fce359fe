/*
 * Shows the gift catalog and sends gifts at the table to one player or to every seat. The catalog
 * and its fetch time are static, so all instances share one cached list. It is fetched again only
 * when no time was stamped yet or the stamp is older than _fetchFrequency. Both send methods check
 * the player's money first, returning -1 on refusal and 0 once sent.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System;
using System.Collections.Generic;

namespace Calrario.Module
{
    public class TableGiftModule : ListModule
    {
        public Binding TabId = new Binding(1);
        public static Binding SelectedGift = new Binding();
        public static Binding UserPreferences = new Binding(typeof(UserPreferences));
        public int PlayerId;

        static long _lastFetchedTime = 0;

        private bool _shouldFetchGifts
            => (_lastFetchedTime == 0) || (Platform.RealTime - _lastFetchedTime > _fetchFrequency);

        /// <summary>
        /// 3600 * 1000 is 3,600,000, in the units of the Platform timers.
        /// </summary>
        private readonly long _fetchFrequency = 3600 * 1000;

        public Action<Sprite2D> OnLoaded;
        public Action<Sprite2D> OnError;
        public Action<Sprite2D> OnNotEnoughMoney;

        static List<GiftModel> _giftList;

        public override void Init()
        {
            // The static selection is cleared each time the module opens.
            SelectedGift.Value = null;
            SetupListBinding();
            GetGifts();

            // The receiver for SendGift, taken from the first script argument.
            PlayerId = Script.Arg(0).ToInt();
        }

        public async void GetGifts()
        {
            if (_shouldFetchGifts)
            {
                var response = await Api.Gift();
                // The cache is replaced even by a failed result, so a failure shows OnError rather
                // than the old list.
                _giftList = response;
                if (response != null && response.Count > 0)
                    _lastFetchedTime = Platform.GetTimer();
            }

            // A failed fetch leaves the time unstamped, so the next opening fetches again.
            if (_giftList != null && _giftList.Count > 0)
            {
                ListBinding.Value = _giftList;

                OnLoaded?.Invoke(this);
            }
            else
                OnError?.Invoke(this);
        }

        public void SetTab(int tab)
        {
            TabId.Value = tab;
        }

        public int SendGift(int giftId, int giftPrice, bool animated = false)
        {
            // A price equal to the player's money is allowed.
            if (giftPrice > GlobalModel.myMoney)
            {
                OnNotEnoughMoney?.Invoke(this);
                return -1;
            }

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
            {
                ["t"] = GameNetwork.TARGET_TABLE
                , ["receiver"] = PlayerId
                , ["gift"] = giftId
                , ["animated"] = animated
            });

            return 0;
        }

        public int SendGiftToAll(int giftId, int giftPrice)
        {
            var aliveSeatCount = 0;
            for (var i = 0; i < GlobalModel.tableModel.seats.Count; i++)
            {
                if (GlobalModel.tableModel.isSeatEmpty(i) == false)
                {
                    aliveSeatCount += 1;
                }
            }
            // Price times occupied seats: a gift of 100 with 4 seats taken needs 400 money, while
            // the message itself carries only the gift id.
            var totalGiftPrice = giftPrice * aliveSeatCount;
            if (totalGiftPrice > GlobalModel.myMoney)
            {
                OnNotEnoughMoney?.Invoke(this);
                return -1;
            }

            GameNetwork.sendByInstance(GameNetwork.UPDATE, new Dynamic()
            {
                ["t"] = GameNetwork.TARGET_TABLE
                , ["gifttable"] = giftId
            });

            return 0;
        }
    }
}
