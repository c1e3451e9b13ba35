/*
 * Reads the server's reply to a referral code request: a success flag, an error code and message,
 * the player id and the referral code. A null reply leaves every field unchanged.
 */
using System;
using calrario.model;
using velleza;
using velleza.tween;
using velleza.util;

namespace Calrario.model {
	public class ReferralCodeModel : velleza.JsonModel {
		public bool Success;
		public string ErrorCode;
		public string ErrorMessage;
		public long PlayerId;
		public String ReferralCode;

		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);

		 	Success = json.ToBool("success");
		 	ErrorCode = json.ToString("code");
		 	ErrorMessage = json.ToString("msg");
			PlayerId = json.ToLong("playerId");
			ReferralCode = json.ToString("referralCode");
		}

	}
}
