/*
 * Parses one radio station entry: a numeric id, the type, the stream address, the file, the name
 * and a second id kept as text from the radioid key, each copied after the base reads the object.
 */
using Calrario.Net;
using Velleza;

namespace Calrario.Model
{
    public class RadioModel : JsonModel
    {
      	public int RadioId;
		public string RadioType;
		public string Rtmp;
		public string RadioFile;
		public string RadioName;

		public string RadioIdByText;

        public override void Deserialize(object json)
        {
            if (json == null) { return; }
            base.Deserialize(json);
        	
			RadioId = json.ToInt("id");
			RadioType = json.ToString("type");
			Rtmp = json.ToString("rtmp");
			RadioFile = json.ToString("file");
			RadioName = json.ToString("name");
			RadioIdByText = json.ToString("radioid");
        }
    }
}
