/*
 * Holds a gift read from JSON: per-language descriptions, a minimum level, a chip amount and an
 * image path. Setting Id or Size rebuilds Path from a fixed template. LocaleLanguage picks the
 * description that matches the user's language preference.
 */
using calrario.model;
using velleza;
using velleza.tween;
using velleza.util;

namespace Calrario.model {
	public class GiftModel : velleza.JsonModel {
		public bool Success;
		public string ErrorCode;
		public string ErrorMessage;
		public string Description;
		public string DescriptionEn;
		public string DescriptionDe;
		public int MinLevelId;
		public string Path;
		public long ChipAmount;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			Description = json.ToString("desc");
			DescriptionEn = json.ToString("desc_en");
			DescriptionDe = json.ToString("desc_de");
			
			MinLevelId = json.ToInt("minlevel");
			Path = json.ToString("path");
			ChipAmount = json.ToLong("chip");
			
			// Id is assigned last on purpose: its setter calls RebuildPath, so any positive id
			// replaces the "path" value read above.
			Id = json.ToInt("id");
		}
		
		string _LocaleLanguage;
		string _size;
		int _id;
		
		public string LocaleLanguage{
			get{
				// The current preference is read on every get, so a value stored through the
				// setter does not change the result. "tr" gives the base Description, "de" gives
				// the German one, and anything else gives English.
				_LocaleLanguage = UserPreferences.Language;
				switch(_LocaleLanguage){
					case "tr":
						return Description;
					case "en":
						return DescriptionEn;
					case "de":
						return DescriptionDe;
					default:
						return DescriptionEn;
				}
			}
			set{
				_LocaleLanguage = value;
			}
		}
		
		public string Size {
			get {
				// Size is never null to callers. With no size set, it falls back to "large".
				return _size ?? "large";
			}
			set {
				_size = value;
				RebuildPath();
			}
		}
		
		public int Id {
			get {
				return _id;
			}
			set {
				_id = value;
				RebuildPath();
			}
		}
		
		void RebuildPath() {
			// Size is never null, so only Id > 0 decides. Example: Size "small" and Id 7 make a
			// file name ending in "g7-small.png", because {1} is the id and {0} is the size.
			if (Size != null && Id > 0) {
				Path = string.Format("http://static.gifts.example/okeyextra/html/static/gift/g{1}-{0}.png", Size, Id);
			}
		}
	}
}
