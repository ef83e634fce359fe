/*
 * Reads one gift from a JSON object and derives its image path and its localized text. Setting Id,
 * which Deserialize does, or setting Size rebuilds Path from the two, so the built path can
 * replace the server path once a positive id arrives. IsVersionEligible compares the client build
 * against the gift's version key.
 */
using Velleza;

namespace Calrario.Model
{
	public class GiftModel : JsonModel
	{
		public bool Success;
		public string ErrorCode;
		public string ErrorMessage;

		public string Description;
		public string DescriptionEn;
		public string DescriptionDe;

		public int MinLevelId;
		public int GroupId;
		public int TypeId;

		public string Path;
		public long ChipAmount;
		public bool IsNew;

		public bool IsVersionEligible;

		private string _LocaleLanguage;
		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			Description = json.ToString("desc");
			DescriptionEn = json.ToString("desc_en");
			DescriptionDe = json.ToString("desc_de");

			MinLevelId = json.ToInt("minlevel");
			Path = json.ToString("path");
			ChipAmount = json.ToLong("chip");
			// Id is set through the property after Path was read, so a positive id overwrites the
			// server path with the built one, while an id of 0 leaves the server path in place.
			Id = json.ToInt("id");
			IsNew = json.ToBool("isnew");
			TypeId = json.ToInt("typeid");
			GroupId = json.ToInt("groupid");

			IsVersionEligible = GameInfo.Build >= json.ToInt("version");
		}
		public string LocaleLanguage {
			get {
				_LocaleLanguage = UserPreferences.Language;
				switch (_LocaleLanguage) {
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
			set { 
				_LocaleLanguage = value;
			}
		}

		private string _size = null;
		public string Size {
			get
			{
				// An unset size reads as "large", so id 7 builds an image named g7-large.png.
				return _size ?? "large";
			}
			set 
			{
				_size = value;
				RebuildPath();
			}
		}

		private int _id = 0;
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
				RebuildPath();
			}
		}

		private void RebuildPath()
		{
			if(Size != null && Id > 0)
			{
				Path = $"http://test.static.example/okeyextra/html/static/gift/g{Id}-{Size}.png";
			}	
		}
	}
}
