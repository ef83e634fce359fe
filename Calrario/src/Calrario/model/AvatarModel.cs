/*
 * Holds one avatar entry read from a JSON object: Deserialize ignores a null input, lets the
 * JsonModel base read first, then copies each keyed value into its field.
 */
using Velleza;

namespace Calrario.Model
{
	public class AvatarModel : JsonModel
	{ 
		public string Path;
		public long Chip;
		public int AvatarId;
		public int Gender;
		public string Created;
		public int MinLevel;
		public bool IsNew;

		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			Path = json.ToString("path");
			Chip = json.ToLong("chip");
			AvatarId = json.ToInt("id");
			Gender = json.ToInt("gender");
			Created = json.ToString("created");
			MinLevel = json.ToInt("minlevel");
			IsNew = json.ToBool("isnew");
		}
	} 
}
