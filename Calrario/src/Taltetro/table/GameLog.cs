/*
 * Table log event codes grouped by hundreds: 1xx for players joining or leaving, 2xx for Gosterge,
 * puff, twin-mode and gift events split into self and others, and 3xx for refused moves and
 * restrictions.
 */
namespace Taltetro.Table
{
    public enum GameLog
    {
        PlayerJoined = 100,
        
        PlayerLeft = 101,

        GostergeSelf = 200,
        
        GostergeThem = 201,

        PuffSelf = 202,

        PuffThem = 203,

        TwinMode = 204,

        GiftSelf = 205,

        GiftThem = 206,

        NotTurn = 300,
        
        PickStoneFirst = 301,
        
        AlreadyPicked = 302,

        OkeyThrown = 303,

        CantFinish = 304,

        HaveToFinishTwin = 305,

        HaveToFinishAfter = 306,
        
        TableChatBanned = 307,
        
        GuestSitExpired = 308,
    }
}
