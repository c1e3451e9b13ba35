/*
 * Shows the user's referral code, lets it be copied or shared, and redeems a code that someone
 * else entered. Redeeming calls the invite API and, on success, approves the friendship and adds
 * the inviter as a friend locally.
 */
using System;
using Velleza.Core.platform;
using Velleza.Core.platform.ShareAbstracts;
using Calrario.model;
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;
using Microsoft.AppCenter.Crashes;
using ShareMessage = Velleza.Core.platform.ShareAbstracts.ShareMessage;


namespace Calrario.Module
{
    public class ReferralCodeModule : UISprite, IBindingContext
    {
        public Binding MyReferralCode = new Binding();
        public Binding ReferralBonus = new Binding();
        public int ErrorCode;
        public Action<Sprite2D> OnReedemError;
        public Action<Sprite2D> OnReedemSuccess;
        string _myReferralCode;

        public override void Init()
        {
            GetMyCode();
        }
        async void GetMyCode()
        {
            string referralId =GlobalModel.myReferral;
            // A locally known referral id is used as it is. Only when it is null is the code
            // fetched from the API.
            _myReferralCode = referralId == null 
                ? (await Api.ReferralCode<ReferralCodeModel>()).ReferralCode 
                : new ReferralCodeModel
                    {ReferralCode = referralId, PlayerId = GlobalModel.myId}.ReferralCode;

            MyReferralCode.Value = _myReferralCode;
            ReferralBonus.Value = GlobalModel.myReferralBonus;
        }
        public void CopyToClipboard()
        {
            // Holds whatever GetMyCode has stored, so this is null until that call finishes.
            Device.Clipboard = _myReferralCode;
        }

        public async void ShareCode(string title, string text,string appid)
        {
            // The share link is the Play Store page built from the given app id.
            var st = await Share.ShareText(new ShareMessage
            {
                Title = title,
                Text = text,
                Url = "https://play.google.com/store/apps/details?id="+appid,
                
            });
            
        }

        public async void ReedemCode(string code)
        {
            // Input is uppercased and trimmed before the emptiness check; empty input does
            // nothing.
            code = code.ToUpper().Trim();
            if (!String.IsNullOrEmpty(code))
            {
                try
                {
                    // Reset so that an error code from an earlier attempt cannot trigger the error
                    // callback.
                    ErrorCode = 0;
                    InviteCodeModel invite = await Api.InviteCode<InviteCodeModel>(code);
                    if (invite.Success == true)
                    {
                        SocialNetwork.ConnectingPlayers(SocialType.APPROVE_FRIENDSHIP, invite.TargetId);
                        // The friend is added locally with relation 1 and the inviter's data from
                        // the invite response.
                        GlobalModel.socialModel.TryAddFriend(new Dynamic
                        {
                            {"id", invite.TargetId},
                            {"name", invite.Nick},
                            {"avatar", invite.Avatar},
                            {"rel", 1}
                        });

                        OnReedemSuccess?.Invoke(this);
                    }
                    else
                    {
                        ErrorCode = invite.ErrorCode.ToInt();

                    }

                    // A failed redeem with an error code of 0 fires neither callback.
                    if (ErrorCode > 0)
                        OnReedemError?.Invoke(this);
                }
                catch (Exception e)
                {
                    // Exceptions are only reported to AppCenter; no callback fires.
                    Crashes.TrackError(e);
                }
            }
        }
    }
}
