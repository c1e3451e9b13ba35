/*
 * Prompt codes. NotYourTurn starts at 1, and members after ChatLimit count up from 4.
 */
namespace gin.dialogs
{
	public enum PromptMessage
	{
		NotYourTurn=1,
		AlreadyPicked=2,
		YourTurn=3,
		ChatLimit = 4,
		/// <summary>
		/// Takes the value 5, one past ChatLimit.
		/// </summary>
		PlayerStatusOnline,
		PlayerStatusOffline,
		TimeoutTurn,
		PassStatePickBoardCard,
        ForbiddenThrownCard,
		CantThrowLastPicked,
		NickChangeLengthLimit,
		ReferralInvalidCode,
        ReferralUsedBefore,
		ReferralCodeIsMine,
        ReferralSuccess,
		ReferralCopied
	}
}
