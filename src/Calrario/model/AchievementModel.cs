/*
 * Reads a player's achievement state from a JSON object with the short keys "i" (id) and "c"
 * (completion as an integer). A null object leaves both fields unchanged.
 */
using calrario.model;
using velleza;
using velleza.tween;
using velleza.util;

namespace Calrario.model {
	public  class AchievementModel : velleza.JsonModel {
		public int id;
		public int Completed;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
		 	
			id = json.ToInt("i");
			Completed = json.ToInt("c");
		}
	}
}
