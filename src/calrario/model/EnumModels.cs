/*
 * Enumerations shared across the model layer. Most values come from declaration order, so
 * reordering members changes the stored or exchanged numbers. GiftName and LoginError use explicit
 * numbers, and a few members are aliases that share a value.
 */
namespace calrario.model
{
    public enum BonusType
    {
        Day, Time, PlayTime, PlayCount
    }
    public enum ChannelType
    {
        Nature, Facebook
    }
    public enum Company
    {
        Wellevex, Lanvinia, Bro3,
        /// <summary>
        /// Alias for Wellevex, so both names have the value 0 and compare equal.
        /// </summary>
        WellevexGames = Wellevex
    }
    /// <summary>
    /// Members are listed out of numeric order and the values have gaps, so a cast from int only
    /// lands on a name for the listed numbers.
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
        Cigar = 19
    }
    /// <summary>
    /// Values run 0 to 13 in declaration order; the grouping comments below rely on that order.
    /// </summary>
    public enum GinRummyMissions
    {
        //0-3
        GIN_WITH_HEARTS,
        GIN_WITH_DIAMONDS,
        GIN_WITH_CLUBS,
        GIN_WITH_SPADES,
        //4-7
        KNOCK_WITH_HEARTS,
        KNOCK_WITH_DIAMONDS,
        KNOCK_WITH_CLUBS,
        KNOCK_WITH_SPADES,
        //8-9
        PLAY_1_HAND,
        PLAY_10_HAND_IN_ROOKIES,
        //10-11
        WIN_30_HAND_WITH_KNOCK,
        WIN_30_HAND_WITH_GIN,
        //12-13
        WIN_20K_BET_TABLE,
        WIN_5K_BET_IN_ROOKIES
    }
    public enum LeaderBoardOpenType
    {
        Lobby,
        Social
    }
    /// <summary>
    /// Failure codes are negative and Success is 0, so a negative value means the login did not
    /// succeed.
    /// </summary>
    public enum LoginError
    {
        Banned = -3,
        OldVersion = -4,
        InvalidFbToken = -5,
        NoInternet = -10,
        GameserverDc = -11,
        NetworkKilled = -12,
        WebserverError = -13,
        NotRegistered = -14,
        CancelFbLogin = -15,
        InternetFilter = -17,
        PrivacyError = -20,
        InvalidAppleLogin = -21,
        TooManyNewAccounts = -22,
        SESSION_QUEUE = -23,
        Success = 0,
        OtherProblem = -1,
        /// <summary>
        /// The last three members are aliases of NetworkKilled, GameserverDc and OldVersion,
        /// reusing their numbers.
        /// </summary>
        onerrornetworksocketkill = NetworkKilled,
        onerrornetworkdisconnectedmsg = GameserverDc,
        UPDATE = OldVersion
    }
    public enum LoginType
    {
        None, Guest, Facebook, AppleSignIn
    }
    public enum MatchMakingSuccess
    {
        LeavedBeforeStart,
        LeavedAfterStart,
        Successful,
        NotEnoughMoney,
        LeavedAfterRound,
        GameCanceled,
        RoundCanceled
    }

    public enum OfferShowType
    {
        Fail, AutoShow, LobbyClick
    }
    public enum PlayType
    {
        PlayNow, TableListSitDown, CreateTable, FriendListJoin, FriendMessageJoin, TableInvitePrompt, FriendCreatedPrompt
    }
}
