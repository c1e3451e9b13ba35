/*
 * Loads the leaderboard with its general, daily and XP rankings, and keeps one shared copy in
 * static fields. Refresh asks the Api again only after a fixed interval has passed, and otherwise
 * returns the cached model. Each row marks whether it belongs to the current player by comparing
 * ids with GlobalModel.myId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using velleza;

namespace Calrario.model {
	public class LeaderBoardModel : velleza.JsonModel {
		public List<LeaderBoardRow> General;
		public List<LeaderBoardRow> Daily;
		public List<LeaderBoardRow> Xp; 
		static LeaderBoardModel _leaderBoardModel;
		static long _lastFetchedTime;
		/// <summary>
		/// The minimum gap between fetches, in the units of Platform.RealTime.
		/// </summary>
		static long _refreshFrequency = 300000;
		public static async Task<LeaderBoardModel > Refresh() {
			// The zero check forces a fetch on the very first call.
			if ((Platform.RealTime - _lastFetchedTime > _refreshFrequency) || _lastFetchedTime == 0) {
	            var leaderBoardModel= await calrario.net.Api.LeaderBoard<LeaderBoardModel>();
	            // A reply is cached only when all three lists were parsed. Otherwise the old model
	            // is returned (null if nothing was ever cached), and the fetch time is left alone
	            // so the next call tries again.
	            if (leaderBoardModel.General != null && leaderBoardModel.Daily != null && leaderBoardModel.Xp != null ) {
		            _leaderBoardModel = leaderBoardModel;
			        _lastFetchedTime = Platform.RealTime;    
	            }
			}
			return _leaderBoardModel;
		}
		public override void Deserialize(object json) {	
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			// Each list is built through the generic JsonModel.Deserialize, which turns every
			// element into a LeaderBoardRow.
			General = JsonModel.Deserialize<List<LeaderBoardRow>>(json.ToObject("general"));
			Daily = JsonModel.Deserialize<List<LeaderBoardRow>>(json.ToObject("daily"));
			Xp = JsonModel.Deserialize<List<LeaderBoardRow>>(json.ToObject("xp"));
		}
	}
	public class LeaderBoardRow : velleza.JsonModel {
		public string Nick;
		public long Money;
		public int RankId;
		public long PlayerId;
		public long AvatarId;
		public string Country;
		public long FacebookId;
		public long Level;
		public long XP;
		public bool IsMe {
			// This is computed on every read, so it follows changes to GlobalModel.myId after the
			// rows were loaded.
			get {return calrario.model.GlobalModel.myId==PlayerId;}
		}
		public override void Deserialize(object json) {	
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Nick = json.ToString("nick");
			Money = json.ToLong("money");
			RankId = json.ToInt("rank");
			PlayerId = json.ToLong("id");
			AvatarId = json.ToLong("avatar");
			FacebookId = json.ToLong("faceId");
			Level = json.ToLong("level");
			XP = json.ToLong("xp");
			Country = json.ToString("country");
		}
	}

	[System.Obsolete("Haxe clientta kullaniliyor")]
	public class FrLeaderBoardModel {
		public bool Success { set; get; }
		public string ErrorCode { set; get; }
		public string ErrorMessage { set; get; }
		public long PlayerId { set; get; }
		public long FacebookId { set; get; }
		public string Nick { set; get; }
		public long AvatarId { set; get; }
		public long Money { set; get; }
		public int RankId { set; get; }
	}
}
