/*
 * Integer codes for model values used across the client: bonus and channel kinds, companies, gift
 * and mission identifiers, login outcomes and methods, matchmaking results, offer and play entry
 * points, friend-relation operations and link kinds. Most members carry explicit values, so when a
 * value is stored or compared, the number counts, not the declaration order.
 */
namespace Calrario.Model
{
    public enum BonusType
    {
        Day = 0,
        Time = 1,
        PlayTime = 2,
        PlayCount = 3,
    }

    public enum ChannelType
    {
        Nature = 0,
        Facebook = 1,
    }

    public enum Company
    {
        Wellevex = 0,
        Lanvinia = 1,
    }

    /// <summary>
    /// Values are explicit, out of declaration order, and skip 2 and 3. A member added without a
    /// number takes the previous member's value plus one, which here can collide with an existing
    /// one: added right after Tea it would be 9, the same as ColdWater.
    /// </summary>
    public enum GiftName
    {
        Tea = 8,
        ColdWater = 9,
        Horsehoe = 1,
        BlueBead = 11,
        King = 4,
        Pacifier = 5,
        Solitare = 6,
        Pepper = 10,
        Watch = 7,
        Clover = 12,
        RedRose = 13,
        Cigarette = 14,
        Dice = 15,
        Whiskey = 16,
        Cake = 17,
        Beer = 18,
        Cigar = 19,
        TurkishCoffee = 20,
        Shisha = 21,
        Chocolate = 22,
        Balloon = 23,
        TurkishBagel = 24,
        Lollipop = 25,
        TurkishDelight = 26,
        TeddyBear = 27,
        Oralet = 28,
    }

    /// <summary>
    /// Suits keep the same order in both families. GIN_WITH runs 0 to 3 as hearts, diamonds, clubs,
    /// spades, and KNOCK_WITH is the same suit plus 4: hearts are 0 and 4, spades 3 and 7.
    /// </summary>
    public enum GinRummyMissions
    {
        PLAY_1_HAND = 8,
        PLAY_10_HAND_IN_ROOKIES = 9,
        KNOCK_WITH_DIAMONDS = 5,
        KNOCK_WITH_SPADES = 7,
        KNOCK_WITH_CLUBS = 6,
        KNOCK_WITH_HEARTS = 4,
        GIN_WITH_DIAMONDS = 1,
        GIN_WITH_SPADES = 3,
        GIN_WITH_CLUBS = 2,
        GIN_WITH_HEARTS = 0,
        WIN_30_HAND_WITH_KNOCK = 10,
        WIN_30_HAND_WITH_GIN = 11,
        WIN_20K_BET_TABLE = 12,
        WIN_5K_BET_IN_ROOKIES = 13,
    }

    public enum LeaderBoardOpenType
    {
        LobbySceneFriendsButton = 0,
        LobbySceneMenuFriendsButton = 1,
        LobbySceneMenuTop25Button = 2,
        LobbySceneTop25Button = 3,
        LobbySceneCarouselFriendsButton = 4,
    }

    /// <summary>
    /// Login failure codes are negative and 0 is success; the gaps in numbering are values not
    /// listed here.
    /// </summary>
    public enum LoginError
    {
        Success = 0,
        UnexpectedError = -1,
        Banned = -3,
        OldVersion = -4,
        InvalidFbToken = -5,
        GameserverDc = -11,
        NetworkKilled = -12,
        WebserverError = -13,
        NotRegistered = -14,
        CancelFbLogin = -15,
        InternetFilter = -17,
        ErrorLocation = -18,
        ErrorVpn = -19,
        InvalidAppleLogin = -21,
        TooManyNewAccounts = -22,
    }

    public enum LoginType
    {
        None = 0,
        Guest = 1,
        Facebook = 2,
        Apple = 3,
    }

    public enum MatchMakingSuccess
    {
        LeavedBeforeStart = 0,
        LeavedAfterStart = 1,
        Successful = 2,
        NotEnoughMoney = 3,
        LeavedAfterRound = 4,
    }

    public enum OfferShowType
    {
        Fail = 0,
        AutoShow = 1,
        LobbyClick = 2,
    }

    public enum PlayType
    {
        PlayNow = 0,
        TableListSitDown = 1,
        CreateTable = 2,
        FriendListJoin = 3,
        FriendMessageJoin = 4,
        TableInvitePrompt = 5,
        FriendCreatedPrompt = 6,
        TableSceneWaitingTables = 7,
        PlayNowFiltered = 8,
    }

    /// <summary>
    /// Opcodes start at 1, so default(RELATION_OPCODES), which is 0, names no operation.
    /// </summary>
    public enum RELATION_OPCODES
    {
        ADDFRIEND = 1,
        REMOVEFRIEND = 2,
        ACCEPTREQUEST = 3,
        DENYREQUEST = 4,
        BLOCKFRIEND = 5,
        UNBLOCKFRIEND = 6,
    }

    public enum URLType
    {
        Email = 0,
        Privacy = 1,
        TermsOfService = 2,
    }
}
