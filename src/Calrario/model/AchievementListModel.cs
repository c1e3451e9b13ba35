/*
 * Reads one achievement definition (id, name, description and money reward) from a JSON object. A
 * null object leaves every field unchanged, and Completed is never set here.
 */
using calrario.model;
using velleza;
using velleza.tween;
using velleza.util;

namespace Calrario.model {
	public  class AchievementListModel : velleza.JsonModel {
		public bool Completed { get; set; }
		public int id;
		public string name;
		public string desc;
		public long money;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
		 	
			id = json.ToInt("id");
			name = json.ToString("name");
			desc = json.ToString("desc");
			money = json.ToLong("money"); 	
		}
	}
}
