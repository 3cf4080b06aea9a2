using System.ComponentModel.DataAnnotations;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public enum CalculateDataStrategy
    {
        CheckConfirmed,
        UseConfirmedOnly,
        UseUnconfirmedAslo,
        UseUnconfirmedAsConfirmed,
        UseConflictedAlso,
        UseConflictedAlsoAndUnconfirmedAsConfirmed
    }

    public enum GroupPointStrategy
    {
        CopyActualRound,
        FromFirstGroupDown,
        FromLastGroupUp
    }
    
    public enum MatchPointsSystemStrategy
    {
        CopyActualRound,
        Constant
    }
    
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum AdvancementPriority : byte
    {
        Advancing = 1,
        Staying,
        Falling
    }

    public enum MucigGreaterThanMuectcgStrategy : byte
    {
        DontCreateNewGroup = 0,
        CreateNewGroupIgnoreMucig = 1,
        CreateNewGroupFillOnlyIfPossible = 2,
        CreateNewGroupFillAsManyAsYouCan = 3
    }

    /// <summary>
    /// MorePoints is pinned to 0 and the rest count up to 16, so inserting a rule renumbers every
    /// rule after it.
    /// </summary>
    public enum RankGroupRule : byte
    {
        MorePoints = 0,
        MorePointsMinitable,
        MutualMatches,
        MoreWonMatches,
        MoreWonMatchesMinitable,
        LessScratches,
        LessScratchesMinitable,
        BetterWonLostGamesRatio,
        BetterWonLostGamesRatioMinitable,
        MoreWonGames,
        MoreWonGamesMinitable,
        PreviousRankLrot,
        PreviousRankLeagueRound,
        LessLostMatches,
        LessLostMatchesMinitable,
        LessLostGames,
        LessLostGamesMinitable
    }

    public enum LeagueRankPointsRuleType : byte
    {
        UseLastOnly = 0,
        UsePlayedOnly,
        UseBestOnly,
        DontUseBest,
        DontUseWorst
    }

    public enum LRCDateErrorType
    {
        Null,
        SDBiggerOrEqualToED,
        PreviousRoundEDbiggerOrEqualToSD,
        EDBiggerOrEqualToNextRoundSD
    }

    public enum TCDateErrorType
    {
        Null,
        SDBiggerOrEqualToED,
        PreviousTournamentEDbiggerOrEqualToSD,
        EDBiggerOrEqualToNextTournamentSD
    }

    /// <summary>
    /// Confirmed is 0, so an uninitialized MatchOutcomeType reads as Confirmed, not Unknown.
    /// </summary>
    public enum MatchOutcomeType
    {
        Confirmed, //represents the fact that the result has been Confirmed by the judges
        Unconfirmed, //represents the fact that the result hasn't yet been Confirmed by one of the judges, although it has been Declared by one of the players involved in the match
        Conflicted, //represents the fact that there is a conflict between this outcome and another one about the same match
        Unknown //represents an unknown result, i.e. neither Declared nor Confirmed yet
    }

    public enum WildCardDefendingRuleType : byte
    {
        WonMatchesMinCount = 0,
        WonMatchesMinPercent,
        LostMatchesMaxCount,
        LostMatchesMaxPercent,
        GroupRankMin,
        MatchesPointsMin,
        MatchesAndGroupPointsMin,
        ScratchesMaxCount,
        ScratchesMaxPercent,
        WonLostMatchesRatioMin,
        WonLostGamesRatioMin
    }
    
    /// <summary>
    /// Each member without a number takes the previous value plus one, so MatchConflict is 5 and
    /// AccountUserSettingsEdit is 16. Inserting a member inside a block shifts the ones after it
    /// and can run into the next block's explicit start.
    /// </summary>
    public enum EventType : byte
    {
        MatchNew = 1,
        MatchEdit,
        MatchDelete,
        MatchConfirm,
        MatchConflict,
        AccountNew = 10,
        AccountEdit,
        AccountDelete,
        AccountActiveState,
        AccountPasswordChange,
        AccountPasswordReset,
        AccountUserSettingsEdit,
        EnrolledNew = 80,
        EnrolledEdit,
        EnrolledDelete,
        EnrolledConfirm,
        VoteNew = 85,
        VoteEdit,
        VoteDelete
    }
}
