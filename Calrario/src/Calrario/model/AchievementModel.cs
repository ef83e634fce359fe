/*
 * Reads achievement data from JSON into two model types: per-player progress, with a numeric id
 * and a completion value under short keys, and catalog entries with a name, a description and a
 * money reward. Null input leaves every field unchanged.
 */
using Velleza;

namespace Calrario.Model
{
    public class AchievementModel : JsonModel
    {
        public int id;
        public int Completed;

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            id = json.ToInt("i");
            Completed = json.ToInt("c");
        }
    }

    public class AchievementListModel : JsonModel
    {
        /// <summary>
        /// Deserialize never sets this; it keeps whatever the caller assigns.
        /// </summary>
        public bool Completed { get; set; }
        public int id;
        public string name;
        public string desc;
        public long money;


        public override void Deserialize(object json)
        {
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
