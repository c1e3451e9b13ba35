namespace Calrario.model {
	public class MergeFbFriendsModel : velleza.JsonModel {
	}
}
