using velleza;

namespace Calrario.model {
	public class AgreementModel : velleza.JsonModel {
		public bool Success;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Success = json.ToBool("success");
		}
	}
}
