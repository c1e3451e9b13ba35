using velleza;

namespace Calrario.model {
	public class OfferListModel : velleza.JsonModel {
		public int Id;
		public bool AutoShow;
		public long Interval;
		public long LastShow;
		public string ExternalRefCode;
		public string LocalPrice;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Id = json.ToInt("id");
			AutoShow = json.ToBool("autoShow");
			Interval = json.ToLong("interval");
			ExternalRefCode = json.ToString("externalref");
		}
	}
}
