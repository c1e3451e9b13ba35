using System.Collections.Generic;
using velleza;

namespace Calrario.model {
	public class InfoModel : velleza.JsonModel {
		public List<object> Divisions;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Divisions = json.ToObject("divisions") as List<object>;
		}
	}
}
